/*
 * Runs an OAuth step for a storage connection. Execute works out the data source URI and the
 * storage kind from the connection and the operation inputs. Authorize then builds one property
 * set, applies the sign-in settings for that kind and dispatches to the helper for that kind. It
 * picks the authorization-URL call when the operation is GetOAuthAuthorizationURL and a token call
 * otherwise. The command passes itself to most helpers as the IConnectionCommand. ReceiveRow uses
 * the context that Execute stores, so Execute must have run first.
 */
using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal class OAuthCommand : ICommand, IConnectionCommand
    {
        /// <summary>
        /// Set by Execute and read by ReceiveRow, so it stays null until Execute has run.
        /// </summary>
        private ConnectionContext context;

        /// <summary>
        /// Each name pair is applied to the row and to the operation output only when the standard
        /// name is empty and its provider alias is not, so a value already under the standard name
        /// is never replaced; after the loop the row goes to OAuthHelper.m and one record is
        /// pushed.
        /// </summary>
        public void ReceiveRow(JsonNodeBuilder props)
		{
			// Google's token operation names its tokens authtoken, refresh_token and expires_in.
			string[] names = { "OAuthAccessToken", "authtoken", "OAuthRefreshToken", "refresh_token", "ExpiresIn", "expires_in" };
			// Steps by 2: names[i] is the standard name and names[i + 1] its alias, e.g. i = 2
			// pairs OAuthRefreshToken with refresh_token.
			for (int i = 0; i < names.Length; i += 2)
			{
				if (AttributeMatcher.IsNullOrEmpty(props.jlu(names[i])) && !AttributeMatcher.IsNullOrEmpty(props.jlu(names[i + 1])))
				{
					props.cB(names[i], props.jlu(names[i + 1]));
					context.SetOutput(names[i], props.jlu(names[i + 1]));
				}
			}
			OAuthHelper.m(props);
			context.PushRecord();
		}

		public string GetOperationName()
		{
			return "";
		}

		public void Execute(ConnectionContext qc)
		{
			context = qc;
			IDataConnection conn = (IDataConnection)context.GetObject("connection");
			// Data source precedence: the connection's DataSource, then its URI, then the
			// operation's URI input.
			string uri = AttributeMatcher.Coalesce(conn.GetConnectionProperty("DataSource"), AttributeMatcher.Coalesce(conn.GetConnectionProperty("URI"), qc.GetInput("URI")));
			// The connection type from the operation input wins over the connection's
			// ConnectionType property.
			StorageKind t = ConnectionTypeRegistry.ResolveType(AttributeMatcher.Coalesce(qc.GetInput("ConnectionType"), conn.GetConnectionProperty("ConnectionType")));
			ConnectionTypeRegistry.ValidateUriPrefix(t, uri);
			// An explicit type is first checked against the URI's prefix; detection from the URI
			// happens only when the type resolves to EXUnknown.
			if (t == StorageKind.EXUnknown)
			{
				t = ConnectionTypeRegistry.DetectConnectionType(uri, conn);
			}
			Authorize(t, conn, qc, this);
		}

		/// <summary>
		/// Works in two passes over the same kind: per-kind setup of connectionProps, then per-kind
		/// dispatch. A kind with no setup branch reaches the SSO check, and a kind with no dispatch
		/// branch ends in the generic redirect or auth-code flow.
		/// </summary>
		private static void Authorize(StorageKind bt, IDataConnection conn, ConnectionContext op, IConnectionCommand ua)
		{
			// connectionProps starts as a fresh input from op, gets DataTypeConverter.J applied
			// with the connection, then receives the operation inputs.
			JsonNodeBuilder connectionProps = op.CreateInput();
			DataTypeConverter.J(connectionProps, conn);
			AttributeMatcher.CopyAttributes(op.GetInput(), connectionProps, true);
			if (bt == StorageKind.EXAWS)
			{
				ConnectionAuthHelpers.ApplyProviderSettings(op, connectionProps);
			}
			else if (bt == StorageKind.EXAzureFilestorage)
			{
				ConnectionAuthHelpers.ApplyPrimaryRequest(op, connectionProps);
			}
			else if (bt == StorageKind.EXGCS)
			{
				ConnectionAuthHelpers.ApplyOAuthConfiguratorSettings(op, connectionProps);
			}
			else if (bt == StorageKind.EXDropbox)
			{
				ConnectionAuthHelpers.ApplyDropboxConnection(op, connectionProps);
			}
			else if (bt == StorageKind.EXSharepointLiveTenant)
			{
				ConnectionAuthHelpers.ApplyOAuthFromConnection(connectionProps, op);
			}
			else if (bt == StorageKind.EXWasabi)
			{
				ConnectionAuthHelpers.ApplyOAuthSessionSettings(op, connectionProps);
			}
			else if (bt == StorageKind.EXAzureBlobDataLake || bt == StorageKind.ABFSS || bt == StorageKind.EXAzureBlob)
			{
				ConnectionAuthHelpers.ApplyAzureDataLakeSettings(connectionProps, conn);
			}
			else if (bt == StorageKind.EXGoogleDrive)
			{
				ConnectionAuthHelpers.ApplyOAuthBasicSettings(connectionProps, conn);
			}
			else if (bt == StorageKind.EXGoogleCloud)
			{
				ConnectionAuthHelpers.ApplyIbmCloudAuthSettings(op, connectionProps, conn);
			}
			else if (!AttributeMatcher.IsNullOrEmpty(conn.GetConnectionProperty("SSOProperties")))
			{
				ProviderSettings.LoadSsoProperties(conn, connectionProps);
				AuthMode ssoType = ProviderSettings.GetProviderType(conn);
				// SharePoint REST with SSO keeps its own dispatch branch only for the
				// Windows-identity header provider; any other SSO type resets bt to EXUnknown, so
				// it takes the generic branch at the end.
				if (bt == StorageKind.EXSharepointREST && ssoType != AuthMode.THTTPHeaderWindowsIdentity)
				{
					bt = StorageKind.EXUnknown;
				}
			}
			// The operation's inputs win over the connection's properties, which the sign-in setups above copy again.
			AttributeMatcher.CopyAttributes(op.GetInput(), connectionProps, true);
			string operation = op.GetInput("operation");
			// Compared case-insensitively; any other operation name takes the token path in each
			// branch below, except where a branch checks its own operation names.
			bool bauth = AttributeMatcher.EqualsIgnoreCase(operation, "GetOAuthAuthorizationURL");
			if (bt == StorageKind.EXAWS)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunGetAuthorizeUrlAction(op, connectionProps);
				}
				else if (!AttributeMatcher.IsNullOrEmpty(connectionProps.jlu("grant_type")) && connectionProps.jlu("grant_type").Equals("REFRESH"))
				{
					connectionProps.cB("refresh_token", connectionProps.jlu("oauthrefreshtoken"));
					ConnectionAuthHelpers.RunRefreshTokenAction(op, connectionProps);
				}
				else
				{
					ConnectionAuthHelpers.RunOAuthTokenAction(op, connectionProps);
				}
			}
			else if (bt == StorageKind.EXGCS || bt == StorageKind.EXAzureFilestorage)
			{
				PrepareOAuth(connectionProps);
				ApplyGoogleDefaults(connectionProps);
				if (bauth)
				{
					ConnectionAuthHelpers.RunGoogleAuthorizationSetup(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunGetOAuthAccessToken(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXDropbox)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunOfflineTokenConfig(op, connectionProps, ua);
				}
				else if (AttributeMatcher.EqualsIgnoreCase(operation, "RefreshOAuthAccessToken"))
				{
					ConnectionAuthHelpers.RunJsonRequestConfig(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunOfflineAccessTokenConfig(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXSharepointLiveTenant)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunItemPostAction(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunItemGetAction(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXWasabi)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunGraphAuthUrlProvider(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunAccessTokenProvider(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXAzureBlobDataLake || bt == StorageKind.ABFSS || bt == StorageKind.EXAzureBlob)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunDataLakeAuthUrlProvider(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunDataLakeTokenProvider(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXSharepointREST)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunSharePointAuthUrlProvider(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunSharePointTokenProvider(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXGoogleDrive)
			{
				if (bauth)
				{
					ConnectionAuthHelpers.RunAuthorizationCodeFlow(op, connectionProps, ua);
				}
				else
				{
					ConnectionAuthHelpers.RunClientCredentialsFlow(op, connectionProps, ua);
				}
			}
			else if (bt == StorageKind.EXGoogleCloud)
			{
				// Only GetOAuthAccessToken triggers a call here; the authorization-URL operation
				// and any other name return without one.
				if (AttributeMatcher.EqualsIgnoreCase(operation, "GetOAuthAccessToken"))
				{
					ConnectionAuthHelpers.RunIbmTokenAction(op, connectionProps, ua);
				}
			}
			else
			{
				// Generic path: the authorization URL uses OAuthRedirectFlow and returns at once;
				// otherwise OAuthAuthCodeFlow runs, with GrantType marked REFRESH when grant_type
				// is exactly REFRESH.
				if (bauth)
				{
					op.Invoke(new OAuthRedirectFlow(), connectionProps);
					return;
				}
				if (!AttributeMatcher.IsNullOrEmpty(connectionProps.jlu("grant_type")) && connectionProps.jlu("grant_type").Equals("REFRESH"))
				{
					connectionProps.cB("GrantType", "REFRESH");
				}
				op.Invoke(new OAuthAuthCodeFlow(), connectionProps);
			}
		}

		/// <summary>
		/// Fills authmode, scope and access_type only when they are empty, so values from the
		/// connection or the operation inputs are kept; the default scope asks for both Drive and
		/// Cloud Storage full control.
		/// </summary>
		private static void ApplyGoogleDefaults(JsonNodeBuilder p)
		{
			if (AttributeMatcher.IsNullOrEmpty(p.jlu("authmode")))
			{
				p.cB("authmode", "WEB");
			}
			if (AttributeMatcher.IsNullOrEmpty(p.jlu("scope")))
			{
				p.cB("scope", "https://www.googleapis.com/auth/drive https://www.googleapis.com/auth/devstorage.full_control");
			}
			if (AttributeMatcher.IsNullOrEmpty(p.jlu("access_type")))
			{
				p.cB("access_type", "OFFLINE");
			}
		}

		private static void PrepareOAuth(JsonNodeBuilder connectionProps)
		{
			OAuthHelper.b(connectionProps);
		}
    }
}
