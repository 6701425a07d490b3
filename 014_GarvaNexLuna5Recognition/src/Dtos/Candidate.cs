using System;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos
{
    /// <summary>
    ///     Кандидат
    /// </summary>
    [Serializable]
    public class Candidate
    {
        /// <summary>
        ///     Степень схожести лица
        /// </summary>
        [JsonProperty("similarity")]
        public double Similarity { get; set; }

        /// <summary>
        ///     Лицо
        /// </summary>
        [JsonProperty("face")]
        public Face Face { get; set; } = new();
    }
}
