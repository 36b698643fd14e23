/*
 * Supplies Microsoft Graph OAuth settings and a server-certificate callback. CreateAuthSettings
 * extends the base settings with endpoint version 2.0, the callback flag, and a scope chosen from
 * the grant type, auth scheme and phase. The overrides return fixed client credentials and the
 * Graph base URL. StoreToken judges a certificate using Context, State and Handler and reports
 * acceptance through a one-element array.
 */
namespace SharePointConnector
{
	///<summary>
	/// Handles the OAuth process for Microsoft Graph in the AuthURL, AdminAuthURL and AccessToken phases.
	///</summary>
	internal class GraphOAuthProvider: GraphAuthorizerBase, IRequestLogger
	{
		/// <summary>
		/// A static array of Graph field names, shared by every instance and reachable from derived
		/// and same-assembly code.
		/// </summary>
		protected internal static string[] ExcludedGraphFields = new string[]
			{
				"ParentReference",
				"serviceProvisioningErrors",
				"authorizationInfo_certificateUserIds",
				"interests",
				"pastProjects",
				"responsibilities",
				"schools",
				"skills",
				"aboutMe",
				"birthday",
				"deviceEnrollmentLimit",
				"mailboxSettings",
				"mySite",
				"preferredName",
				"hireDate",
				"ageGroup",
				"assignedLicenses",
				"assignedPlans",
				"consentProvidedForMinor",
				"creationType",
				"customSecurityAttributes",
				"externalUserState",
				"externalUserStateChangeDateTime",
				"faxNumber",
				"legalAgeGroupClassification",
				"licenseAssignmentStates",
				"passwordPolicies",
				"passwordProfile",
				"preferredDataLocation",
				"provisionedPlans",
				"proxyAddresses",
				"showInAddressList",
				"signInSessionsValidFromDateTime",
				"usageLocation"
			};
		/// <summary>
		/// An opaque value passed unchanged to Handler.ValidateCertificate in StoreToken.
		/// </summary>
		public object State;
		/// <summary>
		/// Assigned only in StoreToken's validation branch, and only after the validator returns
		/// without throwing.
		/// </summary>
		protected internal byte[] TokenBytes;
		/// <summary>
		/// Read in every StoreToken branch, so it must be set before any certificate arrives.
		/// </summary>
		protected internal ConnectionContext Context;
		/// <summary>
		/// Asked first whether validation is disabled, and then given every certificate. It starts
		/// as NoOpCertificateValidator.Instance.
		/// </summary>
		public CertificateValidatorBase Handler = NoOpCertificateValidator.Instance;

		///<summary>
		/// Auth URL type.
		///</summary>
		private string authUrlType = "AuthURL";

		///<summary>
		/// Method to initialize a new instance of <see cref="GraphOAuthProvider"/>.
		///</summary>
		public GraphOAuthProvider() { }

		///<summary>
		/// Method to initialize a new instance of <see cref="GraphOAuthProvider"/> in the Admin-Auth Phase or User-Auth Phase.
		///</summary>
		///<param name="authUrlType">Type of url (authurl/admin authurl) to instantiate.</param>
		public GraphOAuthProvider(string authUrlType)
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
			settings.cB("useEvdeFenCallback", "true");
			settings.cB("oauthendpointversion", "2.0");
			// The CLIENT grant or either service-principal scheme forces the .default scope,
			// overriding any scope the caller passed.
			if ((!AttributeMatcher.IsNullOrEmpty(grantType) && AttributeMatcher.EqualsIgnoreCase(grantType, "CLIENT")) || AttributeMatcher.EqualsIgnoreCase(connection.GetConnectionProperty("authscheme"), "azureServicePrincipal") || AttributeMatcher.EqualsIgnoreCase(connection.GetConnectionProperty("authscheme"), "azureServicePrincipalcert"))
			{
				settings.cB("scope", "https://graph.microsoft.com/.default");
			}
			else if (AttributeMatcher.IsNullOrEmpty(context.GetInput("scope")) && AttributeMatcher.EqualsIgnoreCase(this.authUrlType, "AdminAuthURL"))
			{
				settings.cB("scope", "https://graph.microsoft.com/files.readwrite.all");
			}
			else if (AttributeMatcher.IsNullOrEmpty(context.GetInput("scope")))
			{
				settings.cB("scope", "offline_access https://graph.microsoft.com/files.readwrite.all");
			}
			return settings;
		}

		public override string GetClientId()
		{
			return "w4ser4Iv0so8ij2rLG8UnhkIgTMLpwK0g3la2xtykUlMVhzsCuYzjuUIlkkOi3eh";
		}

		public override string GetClientSecret()
		{
			return "6XlSg7Vb5EOUp09GxgMLF/LArIpXHF+M4sRCU07HqK6qMRfVsG9X5tunq0uPofjU";
		}

		public override string GetBaseUrl()
		{
			return "https://graph.microsoft.com/";
		}

		///<summary>
		/// Method to handle certificates as per the option given by client.
		///</summary>
		///<param name="certificate">Certificate data.</param>
		///<param name="accepted">Acceptance flag.</param>
		public void StoreToken(byte[] certificate, string subject, string issuer, string fingerprint, bool[] accepted)
		{
			// The certificate is validated only when the handler has not disabled validation and
			// it is not yet accepted. Otherwise it is just logged against the sslcert input.
			if (!Handler.IsValidationDisabled() && !accepted[0])
			{
				try
				{
					// The verdict overwrites accepted[0], which the caller reads back. If the
					// validator throws, both the flag and TokenBytes keep their earlier values.
					accepted[0] = CertificateValidator.ValidateConnectionCertificate(this.Context, certificate, accepted[0]);
					TokenBytes = certificate;
				}
				catch (System.Exception)
				{
				}
			}
			else
			{
				try
				{
					CertificateValidator.LogServerCertificate(this.Context, this.Context.GetInput("sslcert"), certificate, accepted[0]);
				}
				catch (System.Exception)
				{
				}
			}
			try
			{
				// Runs after either branch, so the handler sees the certificate together with the
				// possibly updated flag.
				Handler.ValidateCertificate((EvdeFen.Sql.ILogger)this.Context.GetObject("logger"), certificate, State, accepted);
			}
			catch (System.Exception)
			{
			}
		}

		public void LogConnect(string requestUrl, string requestMethod, string body, int statusCode, string statusMessage, string requestId)
		{
		}

		public void LogRequest(string targetUrl, string name, string value, string path, int version, string domain, string comment, long maxAge, string expires, bool secure)
		{
		}

		public void SetLogLevel(int level)
		{
		}

		public void LogEvent(int eventId, string message)
		{
		}

		public void LogBatch(int first, int second, bool[] flags)
		{
		}

		public void LogRecord(int id, string name, string value)
		{
		}

		public void LogPayload(int id, long offset, int length, byte[] data)
		{
		}

		public void LogProperty(string name, string value)
		{
		}

		public void LogProgress(int id, long current, long total, int percent)
		{
		}

		public void LogMessage(string message)
		{
		}

		public void LogCount(int count)
		{
		}
	}
}
