/*
 * Top-level message wrapping one Event with its handler id, request id and time; the hyphenated
 * keys are spelled out in JsonProperty.
 */
using System;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;

[Serializable]
public class LunaMessage
{
    [JsonProperty("event-time")]
    public DateTime EventTime { get; set; }

    [JsonProperty("event")]
    public Event Event { get; set; } = new();

    [JsonProperty("handler_id")]
    public string HandlerId { get; set; } = string.Empty;

    [JsonProperty("Luna-Request-id")]
    public string LunaRequestId { get; set; } = string.Empty;
}
