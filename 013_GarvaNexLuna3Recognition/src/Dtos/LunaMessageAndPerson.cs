/*
 * These are data classes mapped to JSON through Newtonsoft property attributes. LunaMessage holds
 * an event with its timestamp, event type, nested result, template, candidate and authorization
 * objects, and a source. LunaPerson holds a person record with the ids of its linked lists and
 * descriptors. Fields that are left out of the JSON keep their initialisers: an empty string, an
 * empty list or a new object.
 */
using Newtonsoft.Json;

namespace GarvaNex.Luna3Recognition.Dtos
{
    [Serializable]
    public class LunaMessage
    {
        [JsonProperty("timestamp")]
        public double Timestamp { get; set; }

        [JsonProperty("event_type")]
        public string EventType { get; set; } = string.Empty;

        [JsonProperty("result")]
        public Result Result { get; set; } = new();

        [JsonProperty("template")]
        public Template Template { get; set; } = new();

        [JsonProperty("candidate")]
        public CandidateListID Candidate { get; set; } = new();

        [JsonProperty("authorization")]
        public Authorization Authorization { get; set; } = new();

        [JsonProperty("source")]
        public string Source { get; set; } = string.Empty;
    }

    [Serializable]
    public class LunaPerson
    {
        [JsonProperty("create_time")]
        public DateTime? CreateTime { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("lists")]
        public List<string> Lists { get; set; } = new List<string>(); 

        [JsonProperty("descriptors")]
        public List<string> Descriptors { get; set; } = new List<string>(); 

        [JsonProperty("user_data")]
        public string UserData { get; set; } = string.Empty;

        [JsonProperty("external_id")]
        public string ExternalId { get; set; } = string.Empty;
    }
}
