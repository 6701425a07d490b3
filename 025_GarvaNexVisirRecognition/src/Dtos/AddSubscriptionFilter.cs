/*
 * A single subscription filter made of a property, an operator and its values. The operator is
 * written under the literal JSON key "@operator".
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class AddSubscriptionFilter
    {
        [JsonProperty("property")]
        public string Property { get; set; } = string.Empty;
        [JsonProperty("@operator")]
        public string Operator { get; set; } = string.Empty;
        [JsonProperty("values")]
        public List<string> Values { get; set; } = new List<string>();
    }
}
