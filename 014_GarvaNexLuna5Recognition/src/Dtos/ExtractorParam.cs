using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;

/// <summary>
/// The property has no JsonProperty attribute, so it serializes under its C# name SamplesIds rather
/// than a snake_case key.
/// </summary>
public class ExtractorParam
{
    /// <summary>
    /// SamplesIds
    /// </summary>
    public List<string> SamplesIds { get; set; } = [];
}
/// <summary>
/// ExtractorResult
/// </summary>
[Serializable]
public class ExtractorResult
{
    /// <summary>
    /// Score
    /// </summary>
    [JsonProperty("score")]
    public double Score { get; set; } = 0;

    /// <summary>
    /// Samples
    /// </summary>
    [JsonProperty("samples")]
    public List<string> Samples { get; set; } = [];

    /// <summary>
    /// AttributeId
    /// </summary>
    [JsonProperty("attribute_id")]
    public string AttributeId { get; set; } = string.Empty;

    /// <summary>
    /// Url
    /// </summary>
    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;
}
