using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The Microsoft identity platform profile of a resource (Graph, Data Lake, Azure Storage):
    /// settings for the OAuth exchange made of the operation's inputs, the connection's OAuth
    /// properties and the authorization and token endpoints of the tenant (OAuthAuthorizationURL
    /// and OAuthAccessTokenURL when set, else those of the AzureEnvironment's login host). The
    /// client is the connection's OAuthClientId/OAuthClientSecret.
    /// </summary>
    internal class GraphAuthorizerBase
    {
        public virtual JsonNodeBuilder CreateAuthSettings(ConnectionContext context)
        {
            JsonNodeBuilder settings = new JsonNodeBuilder();
            JsonNodeBuilder input = context.GetInput();
            foreach (string name in input.GetNames())
            {
                for (int index = 0; index < input.jlk(name); index++)
                {
                    settings.dS(name, input.Get(name, index), index);
                }
            }
            return T(context, settings);
        }

        /// <summary>
        /// Completes the settings of the exchange from the connection: client, callback, tokens,
        /// scope and endpoints.
        /// </summary>
        public JsonNodeBuilder T(ConnectionContext context, JsonNodeBuilder settings)
        {
            IDataConnection connection = context.GetObject("connection") as IDataConnection;
            OAuthHelper.p(connection, settings, GetClientId(), GetClientSecret());
            string tenant = "common";
            string host = "https://login.microsoftonline.com";
            if (connection != null)
            {
                tenant = AttributeMatcher.Coalesce(connection.GetConnectionProperty("AzureTenant"), tenant);
                string environment = AttributeMatcher.Coalesce(connection.GetConnectionProperty("AzureEnvironment"), "GLOBAL");
                if (AttributeMatcher.EqualsIgnoreCase(environment, "CHINA"))
                {
                    host = "https://login.chinacloudapi.cn";
                }
                else if (environment.ToUpperInvariant().StartsWith("USGOVT"))
                {
                    host = "https://login.microsoftonline.us";
                }
                Default(settings, "authorization_url", connection.GetConnectionProperty("OAuthAuthorizationURL"));
                Default(settings, "access_token_url", connection.GetConnectionProperty("OAuthAccessTokenURL"));
            }
            Default(settings, "authorization_url", host + "/" + tenant + "/oauth2/v2.0/authorize");
            Default(settings, "access_token_url", host + "/" + tenant + "/oauth2/v2.0/token");
            if (!AttributeMatcher.IsNullOrEmpty(GetResourceUrl()))
            {
                Default(settings, "scope", GetResourceUrl() + ".default offline_access");
            }
            return settings;
        }

        private static void Default(JsonNodeBuilder settings, string name, string value)
        {
            if (AttributeMatcher.IsNullOrEmpty(settings.jlu(name)) && !AttributeMatcher.IsNullOrEmpty(value))
            {
                settings.cB(name, value);
            }
        }

        /// <summary>
        /// The settings of the exchange for an operation context.
        /// </summary>
        public virtual JsonNodeBuilder GetConnection(ConnectionContext context)
        {
            return CreateAuthSettings(context);
        }

        public virtual JsonNodeBuilder Authorize(ConnectionContext context)
        {
            return GetConnection(context);
        }

        public virtual string GetClientId()
        {
            return null;
        }

        public virtual string GetClientSecret()
        {
            return null;
        }

        public virtual string GetBaseUrl()
        {
            return null;
        }

        public virtual string GetResourceUrl()
        {
            return null;
        }

        public virtual string GetSigningKey()
        {
            return null;
        }

        public virtual string GetAccessKey()
        {
            return null;
        }
    }
}
