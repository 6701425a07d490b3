/*
 * Token endpoint reply that uses the snake_case field names of an OAuth 2.0 token response.
 * ExpiresIn is an int, so the lifetime must fit in 32 bits to deserialize.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class CreateTokenResult
    {
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;
        [JsonProperty("token_type")]
        public string TokenType { get; set; } = string.Empty;
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; } = string.Empty;
        [JsonProperty("scope")]
        public string Scope { get; set; } = string.Empty;
    }
}
