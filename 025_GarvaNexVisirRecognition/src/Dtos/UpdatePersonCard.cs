using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    /// <summary>
    /// Internal, and carries only the name, so other card fields are not part of this body.
    /// </summary>
    [Serializable]
    internal class UpdatePersonCard
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
