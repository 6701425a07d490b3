/*
 * Deserializes the camera service's device list, an OData wrapper whose value array holds one
 * Camera per device. Camera keeps each device's identity, names, type, state and licensing data,
 * plus several fields typed as object whose shape is left open.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class DeviceListResponse
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public List<Camera> Value { get; set; } = new List<Camera>();
    }

    [Serializable]
    public class Camera
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("systemName")]
        public string SystemName { get; set; } = string.Empty;
        [JsonProperty("displayName")]
        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// The new object() default survives only when the key is absent. Newtonsoft.Json assigns
        /// null for an explicit JSON null, and nested objects arrive as JToken values.
        /// </summary>
        [JsonProperty("oldSystemName")]
        public object OldSystemName { get; set; } = new object();
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
        [JsonProperty("model")]
        public object Model { get; set; } = new object();
        [JsonProperty("metadata")]
        public object Metadata { get; set; } = new object();
        [JsonProperty("licensedFeatures")]
        public string LicensedFeatures { get; set; } = string.Empty;
        [JsonProperty("locationId")]
        public object LocationId { get; set; } = new object();
        [JsonProperty("groupId")]
        public string GroupId { get; set; } = string.Empty;
        /// <summary>
        /// Non-nullable, so a missing key leaves default(DateTime), which looks the same as a real
        /// minimum date.
        /// </summary>
        [JsonProperty("created")]
        public DateTime Created { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("state")]
        public string State { get; set; } = string.Empty;
        [JsonProperty("detectedObjectTypes")]
        public List<object> DetectedObjectTypes { get; set; } = new List<object>();
    }
}
