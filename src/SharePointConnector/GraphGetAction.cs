namespace SharePointConnector
{
    /// <summary>
    /// Access-token phase of a Microsoft identity sign-in: the subclass names its profile and
    /// p() gets the token with the grant of the settings (code, with the PKCE verifier under
    /// AuthScheme OAuthPKCE, refresh, client credentials) and
    /// writes OAuthAccessToken, OAuthRefreshToken and ExpiresIn.
    /// </summary>
    internal abstract class GraphGetAction : ICommand
    {
        public virtual void Execute(ConnectionContext context)
        {
            ConfigureConnection(context);
        }

        public virtual void ConfigureConnection(ConnectionContext context)
        {
            Process(context);
        }

        public virtual void Process(ConnectionContext context)
        {
        }

        protected void p(ConnectionContext context, GraphAuthorizerBase profile, bool raiseErrors = true)
        {
            ConnectionContext exchange = new ConnectionContext(profile.Authorize(context));
            exchange.SetObject("connection", context.GetObject("connection"));
            CodeChallengeSource source = CodeChallengeSource.OZ(exchange);
            source.dJ(AttributeMatcher.EqualsIgnoreCase(exchange.GetInput("AuthScheme"), "OAuthPKCE"));
            int mode = AttributeMatcher.EqualsIgnoreCase(exchange.GetInput("AuthMode"), "APP") ? 1 : 0;
            OAuthFlowHelper.Authorize(source, exchange, raiseErrors, mode);
            context.SetOutput("OAuthAccessToken", source.GetAccessToken());
            context.SetOutput("OAuthRefreshToken", source.GetRefreshToken());
            context.SetOutput("ExpiresIn", source.GetExpiresIn());
            context.PushRecord();
        }
    }
}
