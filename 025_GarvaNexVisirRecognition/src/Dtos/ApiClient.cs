/*
 * Models one API client record as the users service returns it: its identity and display name,
 * grant types, scopes, roles and token lifetime settings, mapped by Newtonsoft.Json to camelCase
 * keys.
 */
using Newtonsoft.Json;

namespace GarvaNex.VisirRecognition.Dtos
{
    [Serializable]
    public class ApiClient
    {
        [JsonProperty("offlineAccess")]
        public bool OfflineAccess { get; set; }
        [JsonProperty("requireClientSecret")]
        public bool RequireClientSecret { get; set; }
        [JsonProperty("accessTokenLifetime")]
        public long AccessTokenLifetime { get; set; }
        [JsonProperty("absoluteRefreshTokenLifetime")]
        public long AbsoluteRefreshTokenLifetime { get; set; }
        [JsonProperty("clientId")]
        public string ClientId { get; set; } = string.Empty;
        [JsonProperty("clientName")]
        public string ClientName { get; set; } = string.Empty;
        [JsonProperty("allowedGrantTypes")]
        public List<string> AllowedGrantTypes { get; set; } = new List<string>();

        [JsonProperty("allowedScopes")]
        public List<string> AllowedScopes { get; set; } = new List<string>();

        /// <summary>
        /// Roles arrive untyped. With object elements, Newtonsoft.Json yields JToken instances for
        /// nested objects and arrays, and plain values for primitives.
        /// </summary>
        [JsonProperty("userRoles")]
        public List<object> UserRoles { get; set; } = new List<object>();
    }
}
