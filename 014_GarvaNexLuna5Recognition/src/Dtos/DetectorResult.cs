using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos
{
    /// <summary>
    /// Результат работы детектора
    /// </summary>
    [Serializable]
    public class DetectorResult
    {
        /// <summary>
        /// Список обнаруженных образов
        /// </summary>
        [JsonProperty("succeeded_images")] public List<SucceededImage> SucceededImages { get; set; } = new();

        /// <summary>
        /// Список необнаруженных образов
        /// </summary>
        [JsonProperty("failed_images")] public List<object> FailedImages { get; set; } = new();
    }
}
