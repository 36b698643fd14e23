/*
 * Resolves the SSO settings that the authenticators share. ReadSsoProperties parses the
 * SSOProperties connection string into a SettingsMap. The lookup methods then try each candidate
 * key first in that map and then as a connection property, falling back to a generic property when
 * none is set. GetProviderType and GetProviderName translate between setting text and AuthMode.
 * ExtractAssertion delegates assertion parsing of IdP responses to SamlDecoder.
 */
namespace SharePointConnector
{
	using System;
	using EvdeFen.Sql;

	internal class ProviderSettings
	{
		private ProviderSettings()
		{
		}

		public static AuthMode GetProviderType(IDataConnection connection)
		{
			var settings = ProviderSettings.ReadSsoProperties(connection);
			string text = null;
			string[] array = new string[]
			{
				"IdpName",
				"IdProvider",
				"SSOProvider",
				"IdPType"
			};
			foreach (string text2 in array)
			{
				// SSOProvider is consulted only when usesso is true. Each key is checked in
				// SSOProperties and then in connection properties before the next key, so IdpName
				// anywhere beats IdProvider anywhere.
				if (!text2.Equals("SSOProvider") || AttributeMatcher.ToBoolean(connection.GetConnectionProperty("usesso"), false))
				{
					if (!AttributeMatcher.IsNullOrEmpty(settings.o(text2)))
					{
						text = settings.o(text2);
						break;
					}

					if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty(text2)))
					{
						text = connection.GetConnectionProperty(text2);
						break;
					}
				}
			}

			if (AttributeMatcher.IsNullOrEmpty(text))
			{
				// With no IdP key set, authscheme decides. For example, authscheme "adfs" gives
				// AuthMode.Adfs, while names outside the five listed give AuthMode.None.
				text = connection.GetConnectionProperty("authscheme");
			}

			var mode = AuthMode.None;
			if (!AttributeMatcher.IsNullOrEmpty(text))
			{
				if (AttributeMatcher.EqualsIgnoreCase(text, "OKTA"))
				{
					mode = AuthMode.Okta;
				}
				else if (AttributeMatcher.EqualsIgnoreCase(text, "ADFS"))
				{
					mode = AuthMode.Adfs;
				}
				else if (AttributeMatcher.EqualsIgnoreCase(text, "AzureAD"))
				{
					mode = AuthMode.AzureAD;
				}
				else if (AttributeMatcher.EqualsIgnoreCase(text, "OneLogin"))
				{
					mode = AuthMode.OneLogin;
				}
				else if (AttributeMatcher.EqualsIgnoreCase(text, "PingFederate"))
				{
					mode = AuthMode.PingFederate;
				}
			}

			return mode;
		}

		public static string GetProviderName(AuthMode mode)
		{
			// The reverse of GetProviderType's names. None, or any other mode, gives an empty
			// string.
			string result = "";
			if (mode == AuthMode.Okta)
			{
				result = "OKTA";
			}
			else if (mode == AuthMode.Adfs)
			{
				result = "ADFS";
			}
			else if (mode == AuthMode.AzureAD)
			{
				result = "AzureAD";
			}
			else if (mode == AuthMode.OneLogin)
			{
				result = "OneLogin";
			}
			else if (mode == AuthMode.PingFederate)
			{
				result = "PingFederate";
			}

			return result;
		}

		public static void LoadSsoProperties(IDataConnection connection, JsonNodeBuilder properties)
		{
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("SSOProperties")))
			{
				try
				{
					var parser = new ConnectionStringParser(connection.GetConnectionProperty("SSOProperties"));
					ConnectionStringPair pair;
					while ((pair = parser.y()) != null)
					{
						// Unlike ReadSsoProperties, every pair is copied, duplicates included,
						// using pair.o as the key and pair.c as the value.
						properties.cB(pair.o, pair.c);
					}
				}
				catch (Exception ex)
				{
					throw new ParseException("", AttributeMatcher.GetMessage(ex), ex);
				}
			}
		}

		public static string GetUserName(IDataConnection connection, SettingsMap settings)
		{
			string[] array = new string[]
			{
				"IdpSystemUserName",
				"SSOUser",
				"IdpUser"
			};
			// Order matters. With SSOUser=a in SSOProperties and IdpSystemUserName=b as a
			// connection property, b wins, because IdpSystemUserName is checked in both places
			// before SSOUser.
			foreach (string text in array)
			{
				if (!AttributeMatcher.IsNullOrEmpty(settings.o(text)))
				{
					return settings.o(text);
				}

				if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty(text)))
				{
					return connection.GetConnectionProperty(text);
				}
			}

			return connection.GetConnectionProperty("user");
		}

		public static string GetPassword(IDataConnection connection, SettingsMap settings)
		{
			string[] array = new string[]
			{
				"IdpSystemPassword",
				"SSOPassword",
				"IdPPassword"
			};
			// The same search pattern as GetUserName, with the generic "password" property as the
			// last resort.
			foreach (string text in array)
			{
				if (!AttributeMatcher.IsNullOrEmpty(settings.o(text)))
				{
					return settings.o(text);
				}

				if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty(text)))
				{
					return connection.GetConnectionProperty(text);
				}
			}

			return connection.GetConnectionProperty("password");
		}

		public static string GetSsoLoginUrl(IDataConnection connection, SettingsMap settings, AuthMode mode)
		{
			string[] array;
			// Only AuthMode.Okta accepts the embed-link keys. Every other mode looks at IdpUrl,
			// and then all modes fall back to SSOLoginUrl.
			if (mode == AuthMode.Okta)
			{
				array = new string[]
				{
					"OktaAppEmbedLink",
					"AppEmbedLink",
					"IdpUrl"
				};
			}
			else
			{
				array = new string[]
				{
					"IdpUrl"
				};
			}

			foreach (string text in array)
			{
				if (!AttributeMatcher.IsNullOrEmpty(settings.o(text)))
				{
					return settings.o(text);
				}

				if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty(text)))
				{
					return connection.GetConnectionProperty(text);
				}
			}

			return connection.GetConnectionProperty("SSOLoginUrl");
		}

		public static string ExtractAssertion(string response)
		{
			return new SamlDecoder().J(response);
		}
		public static string GetMfaPassCode(IDataConnection connection, SettingsMap settings)
		{
			// Lookup runs from SSOProperties to the connection property to an empty string.
			return AttributeMatcher.Coalesce(settings.o("MFAPassCode"), AttributeMatcher.Coalesce(connection.GetConnectionProperty("MFAPassCode"), ""));
		}

		public static bool GetMfaRememberDevice(IDataConnection connection, SettingsMap settings)
		{
			// A nested default: the SSOProperties value, else the connection property, else true.
			return AttributeMatcher.ToBoolean(settings.o("MFARememberDevice"), AttributeMatcher.ToBoolean(connection.GetConnectionProperty("MFARememberDevice"), true));
		}

		internal static SettingsMap ReadSsoProperties(IDataConnection connection)
		{
			try
			{
				var connectionProperty = connection.GetConnectionProperty("SSOProperties");
				var settings = new SettingsMap();
				if (!AttributeMatcher.IsNullOrEmpty(connectionProperty))
				{
					var parser = new ConnectionStringParser(connectionProperty);
					ConnectionStringPair pair;
					while ((pair = parser.y()) != null)
					{
						// Null keys are skipped and the first occurrence of a key wins. A null
						// value is stored as an empty string after the \s+ pattern is applied
						// through AttributeMatcher.Ie.
						if (pair.K != null && !settings.ContainsKey((object)pair.K))
						{
							string text = pair.c ?? "";
							text = AttributeMatcher.Ie(text, "\\s+", "");
							settings.MI(pair.K, text);
						}
					}
				}

				return settings;
			}
			catch (Exception ex)
			{
				// Any parse failure is rethrown as ParseException with an empty source and the
				// original exception as its cause.
				throw new ParseException("", AttributeMatcher.GetMessage(ex), ex);
			}
		}
	}
}
