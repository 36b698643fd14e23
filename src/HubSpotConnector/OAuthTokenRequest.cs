namespace HubSpotConnector
{
    internal class OAuthTokenRequest : OAuthTokenRequestBase
    {
        /// <summary>
        /// Adds the parameters for requests for getting the OAuth Access Token.
        /// </summary>
        /// <param name="c">Settings containing the configuration received by the processor.</param>
        /// <param name="d">Current instance of the HttpClientRequest Class.</param>
        public override void BuildTokenParams(IConnectionSettings c, HttpClientRequest d)
        {
            FormParameters formParams = d.GetForm();

            // Scopes are applied before state and redirect parameters are added.
            HubSpotApiHelpers.ApplyOAuthScopes(c, d);

            if (!StringUtil.IsNullOrEmpty(c.GetProperty("State")))
                formParams.Set("state", c.GetProperty("State"));

            // redirect_uri is sent only when IsEvdeFenOAuth is false and a callback URL is given.
            if (!StringUtil.ParseBool(c.GetProperty("IsEvdeFenOAuth"), false) && !StringUtil.IsNullOrEmpty(c.GetProperty("CallbackUrl")))
                formParams.Set("redirect_uri", c.GetProperty("CallbackUrl"));
        }
    }
}
