/*
 * Deserializes the person card category list. Each PersonCardCategory carries its id, area, name,
 * processing and duplicate-check flags, and several open-typed settings.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class GetPersonCardCategoriesResult
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<PersonCardCategory> Value { get; set; } = new List<PersonCardCategory>();
    }

    [Serializable]
    public class PersonCardCategory
    {
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("areaId")]
        public string AreaId { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Typed object, so a numeric threshold arrives as a boxed long or double, or as null, and
        /// must be converted before it is compared.
        /// </summary>
        [JsonProperty("compareThreshold")]
        public object CompareThreshold { get; set; } = new object();
        [JsonProperty("isProcessingEnabled")]
        public bool IsProcessingEnabled { get; set; }
        /// <summary>
        /// This flag is reported per category. AddImageToPersonCard separately sets
        /// IsCheckDuplicateEnabled=false in its own query string.
        /// </summary>
        [JsonProperty("isCheckDuplicateEnabled")]
        public bool IsCheckDuplicateEnabled { get; set; }
        [JsonProperty("description")]
        public object Description { get; set; } = new object();
        [JsonProperty("settings")]
        public object Settings { get; set; } = new object();
        [JsonProperty("oldName")]
        public object OldName { get; set; } = new object();
        [JsonProperty("identNotificationColor")]
        public object IdentNotificationColor { get; set; } = new object();
    }
}
