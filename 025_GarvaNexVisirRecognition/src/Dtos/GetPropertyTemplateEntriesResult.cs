/*
 * Models person card property templates. PropertyTemplate pairs a template id with its values, and
 * each PropertyValue points to an entry through PropertyTemplateEntryId. PropertyTemplateEntries
 * is an OData list whose PropertyTemplateEntryValue items each describe one field: its owning
 * template, names, type, deletion flag, allowed values, and an open-typed default, hint and old
 * name.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class PropertyValue
    {
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
        /// <summary>
        /// Matches PropertyTemplateEntryValue.Id by string content. Nothing in these types checks
        /// that such an entry exists.
        /// </summary>
        [JsonProperty("propertyTemplateEntryId")]
        public string PropertyTemplateEntryId { get; set; } = string.Empty;
    }

    [Serializable]
    public class PropertyTemplate
    {
        [JsonProperty("propertyValues")]
        public List<PropertyValue> PropertyValues { get; set; } = new List<PropertyValue>();
        [JsonProperty("templateId")]
        public string TemplateId { get; set; } = string.Empty;
    }

    [Serializable]
    public class PropertyTemplateEntries
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<PropertyTemplateEntryValue> Value { get; set; } = new List<PropertyTemplateEntryValue>();
    }

    [Serializable]
    public class PropertyTemplateEntryValue
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("propertyTemplateId")]
        public string PropertyTemplateId { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("displayName")]
        public string DisplayName { get; set; } = string.Empty;
        [JsonProperty("propertyTypeId")]
        public string PropertyTypeId { get; set; } = string.Empty;
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; } = new object();
        /// <summary>
        /// Held as one raw string rather than as a list of choices.
        /// </summary>
        [JsonProperty("allowedValues")]
        public string AllowedValues { get; set; } = string.Empty;
        [JsonProperty("hint")]
        public object Hint { get; set; } = new object();
        [JsonProperty("oldName")]
        public object OldName { get; set; } = new object();
    }
}
