namespace FocusBox.Utils
{
    /// <summary>
    /// Constants of the OAuth2 requests.
    /// </summary>
    public static class OAuth2Constants
    {
        /// <summary>
        /// Field names read from the token endpoint's response.
        /// </summary>
        public const string KeyToken = "access_token";
        public const string KeyRefreshToken = "refresh_token";
        public const string KeyExpiresIn = "expires_in";
        public const string RequestMethodPost = "POST";
        public const string MethodTryRefreshAuthToken = "TryRefreshAuthToken";
        /// <summary>
        /// The literal text "null", not a null reference.
        /// </summary>
        public const string Null = "null";
    }
}
