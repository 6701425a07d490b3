/*
 * OData list of property templates. Each item has an id, area, name, deletion flag, template
 * string and an open-typed old name.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class PropertyTemplates
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<PropertyTemplatesValue> Value { get; set; } = new List<PropertyTemplatesValue>();
    }

    [Serializable]
    public class PropertyTemplatesValue
    {
        /// <summary>
        /// PropertyTemplateEntryValue.PropertyTemplateId and PropertyTemplate.TemplateId hold ids
        /// of this kind.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("areaId")]
        public string AreaId { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("templateString")]
        public string TemplateString { get; set; } = string.Empty;
        [JsonProperty("oldName")]
        public object OldName { get; set; } = new object();
    }
}
