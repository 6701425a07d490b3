/*
 * OData collection of person cards. Each PersonCard holds its id, name, category, main image id,
 * creator, header, deletion flag and dates.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class GetAllPersonCardsResponse
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<PersonCard> Value { get; set; } = new List<PersonCard>();
    }

    [Serializable]
    public class PersonCard
    {
        /// <summary>
        /// When a query projects only id, as GetAllPersonIds does with $select=id, every other
        /// property keeps its initializer. Empty strings and default dates then mean the value was
        /// absent, not blank.
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("mainImageMetadataId")]
        public string MainImageMetadataId { get; set; } = string.Empty;
        [JsonProperty("dateCreated")]
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Nullable, unlike DateCreated, so a JSON null is kept as null rather than turned into a
        /// date.
        /// </summary>
        [JsonProperty("dateModified")]
        public DateTime? DateModified { get; set; }
        [JsonProperty("personCardCategoryId")]
        public string PersonCardCategoryId { get; set; } = string.Empty;
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; } = string.Empty;
        /// <summary>
        /// Typed object, so this value arrives as a boxed primitive, a JToken or null, depending on
        /// the JSON.
        /// </summary>
        [JsonProperty("activePropertyTemplateId")]
        public object ActivePropertyTemplateId { get; set; } = new object();
        [JsonProperty("activeEntityValidityId")]
        public object ActiveEntityValidityId { get; set; } = new object();
        [JsonProperty("header")]
        public string Header { get; set; } = string.Empty;
    }
}
