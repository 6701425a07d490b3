/*
 * Shaped for an id-only projection such as GetPersonCardImageIds ($select=id), so each Value
 * element keeps just an image id.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class GetPersonCardImageIdsResult
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<Value> Value { get; set; } = new List<Value>();
    }

    [Serializable]
    public class Value
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
    }
}
