using System;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos
{
    /// <summary>
    ///     Результат создания лица
    /// </summary>
    [Serializable]
    public class CreateFaceResult
    {
        /// <summary>
        ///     Идентификатор лица
        /// </summary>
        [JsonProperty("face_id")]
        public string FaceId { get; set; } = string.Empty;

        /// <summary>
        ///     URL изображения
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; } = string.Empty;
    }
}
