namespace HubSpotConnector
{
    /// <summary>
    /// Refreshes the tokens: the token request with grant_type refresh_token and the refresh
    /// token (the OAuthRefreshToken input or property) in place of the code; ClearStateProperty
    /// takes out what a refresh does not send.
    /// </summary>
    internal class OAuthRefreshTokenRequest : OAuthTokenRequestBase
    {
        public override void BuildTokenParams(IConnectionSettings c, HttpClientRequest d)
        {
            ConnectionSettings connection = (ConnectionSettings)c.GetObject("connection");
            FormParameters form = d.GetForm();
            form.Set("grant_type", "refresh_token");
            form.Remove("code");
            form.Set("refresh_token", StringUtil.Coalesce(c.GetProperty("OAuthRefreshToken"), connection.GetConnectionProperty("OAuthRefreshToken")));
            ClearStateProperty(c, d);
        }

        public virtual void ClearStateProperty(IConnectionSettings settings, HttpClientRequest request)
        {
        }
    }
}
