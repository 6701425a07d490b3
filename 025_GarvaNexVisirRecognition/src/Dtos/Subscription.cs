/*
 * Models a subscription as the notifications service returns it, nested three levels deep: a
 * Subscription owns Filters, and each Filter owns FilterValues. Each child repeats its parent's id
 * (SubscriptionId, FilterId). Its values are objects with ids, not the plain strings that
 * AddSubscriptionFilter sends.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class Subscription
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("token")]
        public string Token { get; set; } = string.Empty;
        [JsonProperty("entityType")]
        public string EntityType { get; set; } = string.Empty;
        [JsonProperty("deliveryMethod")]
        public string DeliveryMethod { get; set; } = string.Empty;
        [JsonProperty("isSubscriberRequired")]
        public bool IsSubscriberRequired { get; set; }
        [JsonProperty("tag")]
        public string Tag { get; set; } = string.Empty;
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        /// <summary>
        /// Defaults to an empty list, so a reply without the key reads as Count 0, while an
        /// explicit JSON null still leaves null.
        /// </summary>
        [JsonProperty("filters")]
        public List<Filter> Filters { get; set; } = new List<Filter>();
    }

    [Serializable]
    public class Filter
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; } = string.Empty;
        [JsonProperty("property")]
        public string Property { get; set; } = string.Empty;
        [JsonProperty("@operator")]
        public string Operator { get; set; } = string.Empty;
        [JsonProperty("values")]
        public List<FilterValue> Values { get; set; } = new List<FilterValue>();
    }

    [Serializable]
    public class FilterValue
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("filterId")]
        public string FilterId { get; set; } = string.Empty;
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }

}
