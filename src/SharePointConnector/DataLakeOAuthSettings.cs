/*
 * Builds Azure Data Lake OAuth settings on top of the base authorizer. It always sets endpoint
 * version 2.0 and the callback flag, then picks a scope from the grant type, auth scheme and
 * phase. The overrides return fixed client credentials and the Data Lake base URL.
 */
namespace SharePointConnector
{
	///<summary>
	/// Contains properties which helps to create OAuth instance for Azure Data Lake with appropriate scopes.
	///</summary>
	internal class DataLakeOAuthSettings: GraphAuthorizerBase
	{
		private readonly string clientId = "VREHtfbbca+Lnl647zvAqSLHOhZQt8/x3L2uusAH0dNH3QmFhbAwMscvWzLJONg6";
		private readonly string clientSecret = "nfa+boxYCYFhg6Alz9lQCifN8NKaWJK4rMLTCr51ce3iAAkKeN3Q3srru9oDtiaF";

		///<summary>
		/// Auth URL type.
		///</summary>
		private string authUrlType = "AuthURL";

		public DataLakeOAuthSettings(string authUrlType)
		{
			this.authUrlType = authUrlType;
		}

		///<summary>
		/// Method to create instance of Admin-OAuth grant type.
		///</summary>
		public override JsonNodeBuilder CreateAuthSettings(ConnectionContext context)
		{
			JsonNodeBuilder settings = base.CreateAuthSettings(context);
			EvdeFen.Sql.IDataConnection connection = (EvdeFen.Sql.IDataConnection)context.GetObject("connection");
			string grantType = connection.GetConnectionProperty("oauthgranttype");
			settings.cB("oauthendpointversion", "2.0");
			settings.cB("useEvdeFenCallback", "true");
			// The CLIENT grant or either service-principal scheme always gets the .default scope,
			// even when the request supplied its own scope.
			if (AttributeMatcher.EqualsIgnoreCase(connection.GetConnectionProperty("authscheme"), "AzureServicePrincipal") || AttributeMatcher.EqualsIgnoreCase(connection.GetConnectionProperty("authscheme"), "AzureServicePrincipalCert") || AttributeMatcher.EqualsIgnoreCase(grantType, "CLIENT"))
			{
				settings.cB("scope", "https://datalake.azure.net//.default");
			}
			else if (AttributeMatcher.IsNullOrEmpty(context.GetInput("scope")) && AttributeMatcher.EqualsIgnoreCase(authUrlType, "AdminAuthURL"))
			{
				settings.cB("scope", "https://datalake.azure.net//.default");
			}
			else if (AttributeMatcher.IsNullOrEmpty(context.GetInput("scope")))
			{
				settings.cB("scope", "https://datalake.azure.net//user_impersonation offline_access");
			}
			return settings;
		}

		public override string GetBaseUrl()
		{
			return "https://datalake.azure.net/";
		}

		public override string GetClientId()
		{
			return this.clientId;
		}

		public override string GetClientSecret()
		{
			return clientSecret;
		}
	}
}
