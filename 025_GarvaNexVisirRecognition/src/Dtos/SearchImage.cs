/*
 * Deserializes an image search reply. Each FaceResult pairs a face's integer rectangle with the
 * same SearchResult lists used for detected-face search.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class FaceInfo
    {
        /// <summary>
        /// Coordinates here are integers, whereas FaceRectangle in event payloads holds them as
        /// strings.
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }
        [JsonProperty("y")]
        public int Y { get; set; }
        [JsonProperty("width")]
        public int Width { get; set; }
        [JsonProperty("height")]
        public int Height { get; set; }
    }

    [Serializable]
    public class FaceResult
    {
        [JsonProperty("faceInfo")]
        public FaceInfo FaceInfo { get; set; } = new FaceInfo();
        [JsonProperty("searchResults")]
        public List<SearchResult> SearchResults { get; set; } = new List<SearchResult>();
    }

    [Serializable]
    public class SearchImageResult
    {
        [JsonProperty("faceResults")]
        public List<FaceResult> FaceResults { get; set; } = new List<FaceResult>();
    }
}
