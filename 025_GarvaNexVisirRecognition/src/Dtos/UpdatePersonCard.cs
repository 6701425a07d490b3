using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    /// <summary>
    /// Internal; carries the card's id, name and category (JSON names as in CreatePersonCardRequest).
    /// </summary>
    [Serializable]
    internal class UpdatePersonCard
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("personCardCategoryId")]
        public string PersonCardCategoryId { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
