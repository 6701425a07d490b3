using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos
{
    /// <summary>
    ///     Детекция
    /// </summary>
    [Serializable]
    public class Detection
    {
        /// <summary>
        ///     Прямоугольник лица
        /// </summary>
        [JsonProperty("rect")]
        public Rect Rect { get; set; } = new();

        /// <summary>
        ///     5 точек определения
        /// </summary>
        [JsonProperty("landmarks5")]
        public List<List<int>> Landmarks5 { get; set; } = new();
    }
}
