/*
 * Models an event as a handler returns it: sample ids, source, tags, a Face, matches and an
 * Attributes record. Unlike Event, attributes arrive under "attributes" and ExternalId is a
 * string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;
#nullable disable
/// <summary>
/// HandlerEvent
/// </summary>
[Serializable]
public class HandlerEvent
{
    /// <summary>
    /// Samples
    /// </summary>
    [JsonProperty("samples")]
    public List<string> Samples { get; set; } = [];

    /// <summary>
    /// Uses the Attributes type rather than FaceAttributes, so basic_attributes is read here.
    /// </summary>
    [JsonProperty("attributes")]
    public Attributes Attributes { get; set; } = new();

    [JsonProperty("source")]
    public string Source { get; set; } = string.Empty;

    [JsonProperty("tags")]
    public List<object> Tags { get; set; } = [];

    [JsonProperty("face")]
    public Face Face { get; set; } = new();

    [JsonProperty("event_id")]
    public string EventId { get; set; } = string.Empty;

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// Same Match shape that Event uses, each entry a label with its candidates.
    /// </summary>
    [JsonProperty("matches")]
    public List<Match> Matches { get; set; } = [];
    [JsonProperty("user_data")]
    public string UserData { get; set; } = string.Empty;
    [JsonProperty("external_id")]
    public string ExternalId { get; set; } = string.Empty;
}
