namespace SharePointConnector
{
    /// <summary>
    /// Authorization-URL phase of a Microsoft identity sign-in: the subclass names its profile
    /// and T() writes the URL (with the PKCE verifier when the settings ask for PKCE).
    /// </summary>
    internal abstract class AuthUrlProviderBase : ICommand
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

        protected void T(ConnectionContext context, GraphAuthorizerBase profile)
        {
            ConnectionContext exchange = new ConnectionContext(profile.Authorize(context));
            exchange.SetObject("connection", context.GetObject("connection"));
            CodeChallengeSource source = CodeChallengeSource.OZ(exchange);
            source.dJ(AttributeMatcher.EqualsIgnoreCase(exchange.GetInput("AuthScheme"), "OAuthPKCE"));
            source.df("SHA256");
            context.SetOutput("url", OAuthFlowHelper.GetAuthorizationUrl(source, exchange, true));
            if (source.IsPkce())
            {
                context.SetOutput("pkceverifier", source.uK());
            }
            context.PushRecord();
        }
    }
}
