namespace HubSpotConnector
{
    /// <summary>
    /// Signs requests: GetAuthorizationHeader gives the Authorization header for a request with the options, a bearer
    /// token of the options' connection for OAuth 2.0, else none.
    /// </summary>
    internal static class RequestSigner
    {
        public static string GetAuthorizationHeader(HttpClientRequest info, string method, string url)
        {
            string token = info.Connection == null ? null : info.Connection.GetConnectionProperty("OAuthAccessToken");
            return info.OAuthVersion == "2.0" && !StringUtil.IsNullOrEmpty(token) ? "Bearer " + token : null;
        }
    }
}
