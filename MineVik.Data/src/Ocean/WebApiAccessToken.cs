namespace MineVik.Data.Ocean
{
    /// <summary>
    /// Main class that is used to do the request and also
    /// to store the main response properties
    /// </summary>
    public class WebApiAccessToken
    {
        /// <summary>
        /// Gets / sets the returned access token
        /// </summary>
        [Newtonsoft.Json.JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets / sets the returned token type
        /// </summary>
        [Newtonsoft.Json.JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Gets / sets the returned expires in value
        /// </summary>
        [Newtonsoft.Json.JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Gets / sets the returned refresh token
        /// </summary>
        [Newtonsoft.Json.JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets / sets the returned scope value
        /// </summary>
        [Newtonsoft.Json.JsonProperty("scope")]
        public string Scope { get; set; }

        /// <summary>
        /// Gets / sets the returned error value
        /// </summary>
        [Newtonsoft.Json.JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Gets / sets the returned error description value
        /// </summary>
        [Newtonsoft.Json.JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Gets / sets the returned error uri value
        /// </summary>
        [Newtonsoft.Json.JsonProperty("error_uri")]
        public string ErrorUri { get; set; }

        /// <summary>
        /// Gets / sets the returned expires value
        /// </summary>
        [Newtonsoft.Json.JsonProperty(".expires")]
        public string ExpiresDateTime { get; set; }
    }
}
