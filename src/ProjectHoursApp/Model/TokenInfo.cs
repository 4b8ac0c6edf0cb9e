using Newtonsoft.Json;

namespace ProjectHoursApp.Model
{
    /// <summary>
    /// The OAuth token response; the same JSON is kept in secure storage.
    /// </summary>
    public class TokenInfo
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        [JsonProperty("expires_in")]
        public int AccessTokenExpiresIn { get; set; }
    }
}
