/*
 * A stored sample with its detection, url and id; Detection starts non-null, so an absent key
 * still yields an object.
 */
using System;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;

[Serializable]
public class Sample
{
    [JsonProperty("detection")]
    public Detection Detection { get; set; } = new();

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("sample_id")]
    public string SampleId { get; set; } = string.Empty;


}
