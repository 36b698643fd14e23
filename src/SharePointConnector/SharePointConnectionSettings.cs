using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	///<summary>
	/// Methods to set the connection properties supplied in the query <see cref="ConnectionContext"/> which pertain to the <see cref="JsonNodeBuilder"/>.
	///</summary>
	internal class SharePointConnectionSettings
	{
		///<summary>
		/// Method to set the connection properties supplied in the query <see cref="ConnectionContext"/> which pertain to the <see cref="JsonNodeBuilder"/> in the request.
		///</summary>
		/// <param name="context">Parameter that represents the set of references for the tables described in the query.</param>
		/// <param name="settings"> Parameter that provides the authentication metadata required for querying the data.</param>
		/// <param name="connection">Parameter that represents the connection object from which the connection properties are maintained.</param>
		public static void ApplySharePointSettings(ConnectionContext context, JsonNodeBuilder settings, ConnectionContext2 connection)
		{
			bool useSso;
			bool hasPassword = false;
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("url")))
			{
				settings.cB("siteurl", connection.GetConnectionProperty("url"));
			}
			else
			{
				throw SharePointErrorMessages.CreateException("SharePoint Exception", "The site URL cannot be empty.");
			}
			if (AttributeMatcher.IsNullOrEmpty(settings.jlu("stsurl")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("stsurl")))
			{
				settings.cB("stsurl", connection.GetConnectionProperty("stsurl"));
			}
			if (AttributeMatcher.IsNullOrEmpty(settings.jlu("user")) && !AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("user")))
			{
				settings.cB("user", connection.GetConnectionProperty("user"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("ssodomain")))
			{
				settings.cB("ssodomain", connection.GetConnectionProperty("ssodomain"));
			}
			useSso = IsSsoScheme(connection);
			settings.cB("UseSSO", AttributeMatcher.Dy(useSso));
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("authscheme")))
			{
				string authScheme = connection.GetConnectionProperty("authscheme").ToUpper();
				if (authScheme.Equals("OAUTH"))
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", "AuthScheme=OAuth is only supported on Sharepoint Online and when Schema=REST.");
				}
				if (authScheme.Equals("KERBEROSDELEGATION"))
				{
					authScheme = "PROPRIETARY";
				}
				settings.cB("authscheme", authScheme);
			}
			if (!AttributeMatcher.IsNullOrEmpty(settings.jlu("password")))
			{
				hasPassword = true;
			}
			else if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("password")))
			{
				settings.cB("password", connection.GetConnectionProperty("password"));
				hasPassword = true;
			}
			if (AttributeMatcher.EqualsIgnoreCase(settings.jlu(""), "NONE"))
			{
				settings.cB("authscheme", "NONE");
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("kerberosspn")))
			{
				settings.cB("kerberosspn", connection.GetConnectionProperty("kerberosspn"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("accesstoken")))
			{
				settings.cB("accesstoken", connection.GetConnectionProperty("accesstoken"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("oauthclientid")))
			{
				settings.cB("client_id", connection.GetConnectionProperty("oauthclientid"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("oauthclientsecret")))
			{
				settings.cB("client_secret", connection.GetConnectionProperty("oauthclientsecret"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("CallbackUrl")))
			{
				settings.cB("CallbackUrl", connection.GetConnectionProperty("CallbackUrl"));
			}
			if (AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("folderoption")))
			{
				settings.cB("folderoption", "RecursiveAll");
			}
			else
			{
				settings.cB("folderoption", connection.GetConnectionProperty("folderoption"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("usentlmv1")))
			{
				if (AttributeMatcher.ToBoolean(connection.GetConnectionProperty("usentlmv1"), false))
				{
					settings.cB("usentlmv2", "false");
				}
				else
				{
					settings.cB("usentlmv2", "true");
				}
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("usedisplaynames")))
			{
				settings.cB("usedisplaynames", connection.GetConnectionProperty("usedisplaynames"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_subsite")))
			{
				settings.cB("_subsite", connection.GetConnectionProperty("_subsite"));
			}
			DataTypeConverter.J(settings, connection);
			string userConnection = connection.GetConnectionProperty("_userconnection");
			if (!AttributeMatcher.IsNullOrEmpty(userConnection))
			{
				settings.cB("ConnectionId", userConnection);
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("isofflinetestrequest")))
			{
				settings.cB("isofflinetestrequest", connection.GetConnectionProperty("isofflinetestrequest"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("sharepointedition")))
			{
				string edition = connection.GetConnectionProperty("sharepointedition").ToLower();
				edition = edition.Replace(" ", "");
				settings.cB("edition", edition);
				bool onPremiseSso = edition.Equals("sharepointonpremise") && (AttributeMatcher.EqualsIgnoreCase(connection.GetConnectionProperty("authscheme"), "ADFS") || AttributeMatcher.ToBoolean(connection.GetConnectionProperty("usesso"), false));
				if ((edition.Equals("sharepointonline") || edition.Equals("online")) || onPremiseSso)
				{
					if (AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("authscheme")) || connection.GetConnectionProperty("authscheme").Equals("NTLM"))
					{
						settings.cB("authscheme", "BASIC");
					}
					if (AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("authcookie")))
					{
						if (!useSso && (AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("user")) || !hasPassword))
						{
							throw SharePointErrorMessages.CreateException("SharePoint Exception", "You must either set an auth cookie or specify a username and password to connect to SharePoint Online.");
						}
						settings.cB("SSOLoginUrl", connection.GetConnectionProperty("SSOLoginUrl"));
						settings.cB("SSOProperties", connection.GetConnectionProperty("SSOProperties"));
						PersistAuthCookie(context, settings, connection);
					}
				}
			}
		}

		///<summary>
		/// Method to obtain or reuse the persisted auth cookie.
		///</summary>
		///<param name="context">Parameter that represents the set of references for the tables described in the query.</param>
		///<param name="settings">Parameter that provides the authentication metadata required for querying the data.</param>
		///<param name="connection">Parameter that represents the connection object from which the connection properties are maintained.</param>
		public static void PersistAuthCookie(ConnectionContext context, JsonNodeBuilder settings, ConnectionContext2 connection)
		{
			if (GetPersistMode(context).Equals("old"))
			{
				LoginCookieHandler handler = new LoginCookieHandler();
				handler.Authenticate(context, settings);
				try
				{
					settings.cB("cookies", handler.Cookie);
					connection.SetConnectionProperty("_persist_authcookie", handler.Cookie);
				}
				catch (Exception)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", "Connection set property error, Property: {0} , Value: {1}", new object[]{"_persist_authcookie", handler.Cookie});
				}
				try
				{
					settings.cB("expires", handler.Expires);
					connection.SetConnectionProperty("_persist_expires", handler.Expires);
				}
				catch (Exception)
				{
					throw SharePointErrorMessages.CreateException("SharePoint Exception", "Connection set property error, Property: {0} , Value: {1}", new object[]{"_persist_expires", handler.Expires});
				}
			}
			else
			{
				settings.cB("cookies", connection.GetConnectionProperty("_persist_authcookie"));
			}
		}

		///<summary>
		/// Returns old or new according to the expiry of auth cookies.
		///</summary>
		///<param name="context">Parameter that represents the set of references for the tables described in the query.</param>
		public static string GetPersistMode(ConnectionContext context)
		{
			ConnectionContext2 connection = (ConnectionContext2)context.GetObject("connection");
			string mode = "old";
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("_persist_expires")))
			{
				long expires = long.Parse(connection.GetConnectionProperty("_persist_expires"));
				long now = (long)System.TimeSpan.FromTicks(System.DateTime.UtcNow.Ticks - new System.DateTime(1970, 1, 1).Ticks).TotalMinutes;
				long remaining = expires - now;
				if (remaining > 30L)
				{
					mode = "new";
				}
				else
				{
					mode = "old";
				}
			}
			return mode;
		}

		///<summary>
		/// Method to determine the <see cref="Boolean"/> property UseSSO.
		///</summary>
		///<param name="connection">Parameter that represents the current connection.</param>
		public static bool IsSsoScheme(EvdeFen.Sql.IDataConnection connection)
		{
			string authScheme = connection.GetConnectionProperty("authscheme");
			return AttributeMatcher.EqualsIgnoreCase(authScheme, "ADFS") || AttributeMatcher.EqualsIgnoreCase(authScheme, "OneLogin") || AttributeMatcher.EqualsIgnoreCase(authScheme, "OKTA") || AttributeMatcher.EqualsIgnoreCase(authScheme, "PingFederate") || AttributeMatcher.ToBoolean(connection.GetConnectionProperty("usesso"), false);
		}
	}
}
