using EvdeFen.Sql;

namespace SharePointConnector
{
	///<summary>
	/// Initializes following connection properties to instantiate OAuth grant type for BOX application.
	///</summary>
	internal class BoxConnectionBuilder
	{
		private static readonly string clientId = "xdop0Oqac3r4sqasdd0OnfGN3cy3erIw3YIWyWOB716qMRfVsG9X5tunq0uPofjU";
		private static readonly string clientSecret = "X2bxJurqhKe/RLN5HUvaq3qvfttLSd0Cc2KcKhP58PwiOJmJfD4Z0beef3hDomzX";

		private BoxConnectionBuilder()
		{
		}

		///<summary>
		/// Method to set the connection properties supplied in the query <see cref="ConnectionContext"/> which pertain to the <see cref="JsonNodeBuilder"/> in the box authentication request.
		///</summary>
		/// <param name="context">Parameter that represents the set of references for the tables described in the query.</param>
		/// <param name="settings">Parameter that provides the authentication metadata required for querying the data.</param>
		public static void ApplyBoxSettings(ConnectionContext context, JsonNodeBuilder settings)
		{
			ApplyBoxConnection((EvdeFen.Sql.IDataConnection)context.GetObject("connection"), settings);
		}

		///<summary>
		/// Method to set the connection properties of the connection which pertain to the <see cref="JsonNodeBuilder"/> in the box authentication request.
		///</summary>
		/// <param name="connection">Parameter that represents the current connection.</param>
		/// <param name="settings">Parameter that provides the authentication metadata required for querying the data.</param>
		public static void ApplyBoxConnection(EvdeFen.Sql.IDataConnection connection, JsonNodeBuilder settings)
		{
			DataTypeConverter.J(settings, connection);
			bool noClientCredentials = AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthClientId")) && AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OAuthClientSecret"));
			if (AttributeMatcher.ToBoolean(settings.jlu("IsEvdeFenApp"), false) || noClientCredentials)
			{
				settings.cB("UseEvdeFenCallback", "true");
				OAuthHelper.p(connection, settings, clientId, clientSecret);
			}
			else
			{
				OAuthHelper.p(connection, settings, clientId, clientSecret);
			}
			string[] properties = new string[]{"OAuthAccessToken", "OAuthJWTSubjectType", "OAuthJWTPublicKeyId", "IncludeCustomFields", "ExposeCollectionViews", "ImpersonateUserMode"};
			foreach (string property in properties)
			{
				bool alreadySet = !AttributeMatcher.IsNullOrEmpty(settings.jlu(property));
				string value = connection.GetConnectionProperty(property);
				bool hasValue = !AttributeMatcher.IsNullOrEmpty(value);
				if (!alreadySet & hasValue)
				{
					if (AttributeMatcher.EqualsIgnoreCase(property, "OAuthAccessToken"))
					{
						settings.cB("accesstoken", value);
					}
					else
					{
						settings.cB(property, value);
					}
				}
			}
			settings.cB("authorize_url", "https://app.box.com/api/oauth2/authorize");
			settings.cB("access_token_url", "https://app.box.com/api/oauth2/token");
			string storeType = settings.jlu("jwt_cert_store_type");
			if (AttributeMatcher.EqualsIgnoreCase(storeType, "BOXJSON"))
			{
				settings.cB("jwt_cert_store_type", "PEMKEY_BLOB");
				settings.cB("is_jwt_json", "true");
				settings.cB("is_blob", "false");
			}
			else if (AttributeMatcher.EqualsIgnoreCase(storeType, "BOXJSONBLOB"))
			{
				settings.cB("jwt_cert_store_type", "PEMKEY_BLOB");
				settings.cB("is_jwt_json", "true");
				settings.cB("is_blob", "true");
			}
		}
	}
}
