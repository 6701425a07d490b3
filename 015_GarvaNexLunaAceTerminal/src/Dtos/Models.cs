using Newtonsoft.Json;

namespace GarvaNex.LunaAceTerminal.Dtos
{
    /// <summary>
    /// The string properties default to empty, so absent keys read as "" rather than null. If
    /// "similarity" is missing, Similarity is 0.
    /// </summary>
    [Serializable]
    public class Candidate
    {
        /// <summary>
        /// Сходство с кандидатом
        /// </summary>
        [JsonProperty("similarity")]
        public double Similarity { get; set; }
        /// <summary>
        /// Идентификатор лица в списке PersonList
        /// </summary>
        [JsonProperty("person_id")]
        public string PersonId { get; set; } = string.Empty;
        /// <summary>
        /// Идентификатор распознанного лица
        /// </summary>
        [JsonProperty("descriptor_id")]
        public string DescriptorId { get; set; } = string.Empty;
        /// <summary>
        /// Дополнительная информация
        /// </summary>
        [JsonProperty("user_data")]
        public string UserData { get; set; } = string.Empty;
        /// <summary>
        /// Внешний идентификатор лица в списке Personlist
        /// </summary>
        [JsonProperty("external_id")]
        public string ExternalId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Rect and RectISO are pre-built, so a face without those keys carries an all-zero rectangle
    /// instead of null. An all-zero rectangle therefore cannot be told apart from an absent one.
    /// </summary>
    [Serializable]
    public class Face
    {
        /// <summary>
        /// Мера уверенности в том, что на изображении лицо, значения от 0 до 1.0, ближе к 1.0 - человек распознан
        /// </summary>
        [JsonProperty("score")]
        public double Score { get; set; }
        /// <summary>
        /// Уникальный идентификатор распознанного лица (одинаков во всех сообщениях)
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// Координаты прямоугольника, включающего распознанную область изображения
        /// </summary>
        [JsonProperty("rect")]
        public Rect Rect { get; set; } = new Rect();
        /// <summary>
        /// Координаты прямоугольника, включающего распознанную область изображения со сдвигом 0,5 пикселя
        /// </summary>
        [JsonProperty("rectISO")]
        public RectISO RectISO { get; set; } = new RectISO();
    }

    /// <summary>
    /// Candidates starts as an empty list, so a response without "candidates" reads as zero matches
    /// rather than null. An explicit JSON null still replaces it with null under Newtonsoft's
    /// default settings.
    /// </summary>
    [Serializable]
    public class Luna3SearchResponse
    {
        /// <summary>
        /// Рассчитанное финальное сходство с кандидатами (не менее указанного в настройках порога и больше -10)
        /// </summary>
        [JsonProperty("candidates")]
        public List<Candidate> Candidates { get; set; } = new();
        /// <summary>
        /// Объект распознанного лица
        /// </summary>
        [JsonProperty("face")]
        public Face Face { get; set; } = new Face();
    }

    /// <summary>
    /// If "error_code" is absent, ErrorCode stays 0, which is indistinguishable from a sent 0.
    /// </summary>
    [Serializable]
    public class LunaError
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        [JsonProperty("error_code")]
        public int ErrorCode { get; set; }
        /// <summary>
        /// Описание ошибки
        /// </summary>
        [JsonProperty("detail")]
        public string Detail { get; set; } = String.Empty;
    }

    [Serializable]
    public class Rect
    {
        /// <summary>
        /// Высота  лица на изображении
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; }
        /// <summary>
        /// Ширина лица на изображении
        /// </summary>
        [JsonProperty("width")]
        public int Width { get; set; }
        /// <summary>
        /// Координата X начальной точки лица на изображении
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }
        /// <summary>
        /// Координата Y начальной точки лица на изображении
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }
    }

    /// <summary>
    /// This has the same JSON keys as Rect but is a separate type, so changing one does not affect
    /// the other.
    /// </summary>
    [Serializable]
    public class RectISO
    {
        /// <summary>
        /// Высота лица на изображении
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; }
        /// <summary>
        /// Ширина лица на изображении
        /// </summary>
        [JsonProperty("width")]
        public int Width { get; set; }
        /// <summary>
        /// Координата X начальной точки лица на изображении со сдвигом на 0,5 пикселя
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }
        /// <summary>
        ///  Координата Y начальной точки лица на изображении со сдвигом на 0,5 пикселя
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }
    }
}
