namespace HubSpotConnector
{
    /// <summary>
    /// Class for creating the URL for requests for getting the OAuth authorization URL.
    /// </summary>
    internal class OAuthAuthorizationUrlRequest : OAuthAuthorizationUrlBase
    {
        /// <summary>
        /// Adds the parameters for requests for getting the OAuth authorization URL.
        /// </summary>
        /// <param name="c">Settings containing the configuration received by the processor.</param>
        /// <param name="d">Current instance of the HttpClientRequest Class.</param>
        public override void BuildAuthorizationParams(IConnectionSettings c, HttpClientRequest d)
        {
            FormParameters formParams = d.GetForm();

            // Builds the same parameters as the token request: scopes, optional state, then
            // redirect_uri.
            HubSpotApiHelpers.ApplyOAuthScopes(c, d);

            if (!StringUtil.IsNullOrEmpty(c.GetProperty("State")))
                formParams.Set("state", c.GetProperty("State"));

            // The callback URL is skipped when IsEvdeFenOAuth is true, even when it is set.
            if (!StringUtil.ParseBool(c.GetProperty("IsEvdeFenOAuth"), false) && !StringUtil.IsNullOrEmpty(c.GetProperty("CallbackUrl")))
                formParams.Set("redirect_uri", c.GetProperty("CallbackUrl"));
        }
    }
}
