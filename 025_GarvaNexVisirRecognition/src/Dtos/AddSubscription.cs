/*
 * Request body for adding a notification subscription: the entity to watch, the delivery method, a
 * tag and a list of filters. Newtonsoft.Json serializes it under camelCase keys.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class AddSubscription
    {
        [JsonProperty("entity")]
        public string Entity { get; set; } = string.Empty;
        [JsonProperty("deliveryMethod")]
        public string DeliveryMethod { get; set; } = string.Empty;
        [JsonProperty("tag")]
        public string Tag { get; set; } = string.Empty;
        [JsonProperty("filters")]
        public List<AddSubscriptionFilter> Filters { get; set; } = new List<AddSubscriptionFilter>();
    }
}
