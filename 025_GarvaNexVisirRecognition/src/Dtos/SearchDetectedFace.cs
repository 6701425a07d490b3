/*
 * Deserializes biometric search replies. SearchDetectedFaceResult holds a list of SearchResult
 * entries, each giving an area id, an error code and message, the applied score threshold and
 * candidate cap, and the matching candidates. FaceResult reuses the same SearchResult type.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class SearchCandidate
    {
        /// <summary>
        /// A double like AppliedScoreThreshold, so the two can be compared directly.
        /// </summary>
        [JsonProperty("score")]
        public double Score { get; set; }
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; } = string.Empty;
        [JsonProperty("personCardId")]
        public string PersonCardId { get; set; } = string.Empty;
        [JsonProperty("imageId")]
        public string ImageId { get; set; } = string.Empty;
    }

    [Serializable]
    public class SearchDetectedFaceResult
    {
        [JsonProperty("searchResults")]
        public List<SearchResult> SearchResults { get; set; } = new List<SearchResult>();
    }

    [Serializable]
    public class SearchResult
    {
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }
        [JsonProperty("areaId")]
        public string AreaId { get; set; } = string.Empty;
        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; } = new object();
        [JsonProperty("appliedScoreThreshold")]
        public double AppliedScoreThreshold { get; set; }
        [JsonProperty("appliedMaxCandidates")]
        public int AppliedMaxCandidates { get; set; }
        [JsonProperty("candidates")]
        public List<SearchCandidate> Candidates { get; set; } = new List<SearchCandidate>();
    }
}
