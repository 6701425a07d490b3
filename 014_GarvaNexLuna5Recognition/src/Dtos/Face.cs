/*
 * Models a stored face: its ids, owner account, source event, user data, avatar, list memberships,
 * detection and sample id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;

#nullable disable
[Serializable]
public class Face
{
    /// <summary>
    /// Non-nullable, so when the key is missing it stays default(DateTime), which is
    /// DateTime.MinValue.
    /// </summary>
    [JsonProperty("create_time")]
    public DateTime CreateTime { get; set; }

    [JsonProperty("face_id")]
    public string FaceId { get; set; } = string.Empty;
    [JsonProperty("account_id")]
    public string AccountId { get; set; } = string.Empty;
    [JsonProperty("event_id")]
    public string EventId { get; set; } = string.Empty;
    [JsonProperty("user_data")]
    public string UserData { get; set; } = string.Empty;
    [JsonProperty("external_id")]
    public string ExternalId { get; set; } = string.Empty;

    [JsonProperty("avatar")]
    public string Avatar { get; set; } = string.Empty;
    /// <summary>
    /// Empty rather than null when the JSON omits "lists".
    /// </summary>
    [JsonProperty("lists")]
    public List<string> Lists { get; set; } = [];
    /// <summary>
    /// Initialised with new(), so a face read without a detection still has one.
    /// </summary>
    [JsonProperty("detection")]
    public Detection Detection { get; set; } = new();
    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;
    [JsonProperty("sample_id")]
    public string SampleId { get; set; } = string.Empty;

}
