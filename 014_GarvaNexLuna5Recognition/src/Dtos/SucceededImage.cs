using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos
{
    /// <summary>
    /// Рспознанное изображение
    /// </summary>
    [Serializable]
    public class SucceededImage
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        [JsonProperty("filename")] public string Filename { get; set; } = string.Empty;

        /// <summary>
        /// Семплы
        /// </summary>
        [JsonProperty("samples")] public List<Sample> Samples { get; set; } = new();
    }
}
