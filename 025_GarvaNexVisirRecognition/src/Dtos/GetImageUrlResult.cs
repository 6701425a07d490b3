/*
 * OData single-value reply from GetImageUrl, in which the image address arrives as a string under
 * "value".
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class GetImageUrlResult
    {
        [JsonProperty("@odata.context")]
        public string DataContext { get; set; } = string.Empty;
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
