namespace SharePointConnector
{
	///<summary>
	/// Methods to set the connection properties supplied in the query <see cref="ConnectionContext"/> which pertain to the <see cref="JsonNodeBuilder"/>.
	///</summary>
	internal class OAuthConfigurator
	{
		///<summary>
		/// Method to set the connection properties supplied in the query <see cref="ConnectionContext"/> which pertain to the <see cref="JsonNodeBuilder"/> in the OAuth request.
		///</summary>
		/// <param name="context"><see cref="ConnectionContext"/> Parameter that represents the set of references for the tables described in the query.</param>
		/// <param name="settings"><see cref="JsonNodeBuilder"/> Parameter that provides the authentication metadata required for querying the data.</param>
		public static void ApplyOAuthSettings(ConnectionContext context, JsonNodeBuilder settings)
		{
			ConnectionContext2 connection = (ConnectionContext2)context.GetObject("connection");
			DataTypeConverter.J(settings, (EvdeFen.Sql.IDataConnection)connection);
			OAuthHelper.U(connection, settings, "efmrNWaJUWOaNjecMUfpNwv7SiDyGguIhDUm6629MQW7xVV1ekmSKt8/fl+a7ZF6AiWf4KYRqFRsTurHXE4VUaf8SPubnT/E63NbJcVQ5j1=", "Kc7+YliAmcg3rrox4/UqfTJR0rgUdqAa6WlwAl7VVNM=", null);
			string clientId = connection.GetConnectionProperty("oauthclientid");
			string clientSecret = connection.GetConnectionProperty("oauthclientsecret");
			if (AttributeMatcher.IsNullOrEmpty(clientId) && AttributeMatcher.IsNullOrEmpty(clientSecret))
			{
				string callbackUrl = settings.jlu("CallbackUrl");
				if (AttributeMatcher.IsNullOrEmpty(callbackUrl))
				{
					callbackUrl = connection.GetConnectionProperty("CallbackUrl");
				}
				if (AttributeMatcher.IsNullOrEmpty(callbackUrl) || AttributeMatcher.EqualsIgnoreCase("http://127.0.0.1/", callbackUrl))
				{
					callbackUrl = "http://127.0.0.1:33332";
				}
				settings.cB("callback_url", "https://oauth.example/oauth/");
				settings.cB("state", callbackUrl);
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("ProjectId")))
			{
				settings.cB("ProjectId", connection.GetConnectionProperty("ProjectId"));
			}
			else
			{
				throw ErrorMessages2.CreateException("OAuthException", "Connection property {0} is required", new object[]{"ProjectId"});
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("oauthaccesstoken")))
			{
				settings.cB("oauthaccesstoken", connection.GetConnectionProperty("oauthaccesstoken"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("SimpleUploadLimit")))
			{
				settings.cB("SimpleUploadLimit", connection.GetConnectionProperty("SimpleUploadLimit"));
			}
		}
	}
}
