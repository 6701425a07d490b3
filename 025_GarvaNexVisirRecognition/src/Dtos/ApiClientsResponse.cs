/*
 * OData collection wrapper holding the context URL and, under "value", the list of API clients.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    public class ApiClientsResponse
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<ApiClient> Value { get; set; } = new List<ApiClient>();
    }
}
