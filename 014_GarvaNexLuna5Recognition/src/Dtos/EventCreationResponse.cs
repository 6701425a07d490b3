using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos
{
    /// <summary>
    /// Ответ при создании события
    /// </summary>
    [Serializable]
    public class EventCreationResponse
    {
        /// <summary>
        /// Массив событий, которые были получены и обработаны
        /// </summary>
        [JsonProperty("events")] public List<HandlerEvent> Events { get; set; } = new();

        /// <summary>
        /// Обнаруженные лица
        /// </summary>
        [JsonProperty("detections")] public Detections Detections { get; set; } = new();
    }
}
