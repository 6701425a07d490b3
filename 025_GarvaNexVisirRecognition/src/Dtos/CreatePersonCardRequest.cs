/*
 * Body for creating a person card, carrying only the target category id and the card's name.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class CreatePersonCardRequest
    {
        [JsonProperty("personCardCategoryId")]
        public string PersonCardCategoryId { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
