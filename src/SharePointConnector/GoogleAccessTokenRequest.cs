/*
 * Obtains a Google OAuth access token by one of three paths: a signed JWT when oauth_use_jwt is
 * true, the instance metadata token endpoint when AuthScheme is GCPInstanceAccount, or a code or
 * refresh exchange in APP or web mode, with optional PKCE. GetOAuthAccessToken runs it after
 * ConfigureCertStore has rewritten the store type inputs. The JWT and exchange paths share the
 * closing code, which writes authtoken, refresh_token and expires_in on one record. The metadata
 * path writes its own record and returns early.
 */
namespace SharePointConnector
{
	internal class GoogleAccessTokenRequest : GoogleAuthBase, ICommand
	{
		/// <summary>
		/// CApi Function entry point
		/// </summary>

		public new string GetDescription()
		{
			return null;
		}

		/// <summary>
		/// Requests an access token from Google.
		/// </summary>
		/// <param name="context">:</param>
		public new void Execute(ConnectionContext context)
		{
			// Connection must be set before CodeChallengeSource.OZ below, which is given this
			// field.
			this.Connection = context;

			// using the jwt
			bool useJWT = AttributeMatcher.ToBoolean(context.GetInput("oauth_use_jwt"), false);

			// authentication scheme required for PKCE
			string authScheme = context.GetInput("AuthScheme");
			ConnectionContext2 conn = (ConnectionContext2)context.GetObject("connection");
			bool useOauthPKCE = AttributeMatcher.EqualsIgnoreCase(authScheme, "OAuthPKCE");
			// Client id and secret are both required unless JWT is used, and the check also runs
			// for GCPInstanceAccount; for example, client_id set with an empty client_secret and
			// oauth_use_jwt false throws.
			if ((AttributeMatcher.IsNullOrEmpty(context.GetInput("client_id")) || AttributeMatcher.IsNullOrEmpty(context.GetInput("client_secret"))) && !useJWT)
			{
				throw GoogleAuthMessages.CreateException("GetOAuthAccessTokenException", "Both the OAuth Client Id and Client Secret must be specified.", System.Array.Empty<object>());
			}

			// check for the test scenario
			if (AttributeMatcher.f())
			{
				AttributeMatcher.yD(context, (string[])null);
			}

			CodeChallengeSource domTreeDriver = CodeChallengeSource.OZ(this.Connection);
			domTreeDriver.L("2.0");
			domTreeDriver.Jn("Google Authorization Successful!");
			domTreeDriver.Jc("Google Authorization Failed!");
			// hiderequestfromlogfile defaults to true, so the call below is skipped only when the
			// input is explicitly false.
			if (AttributeMatcher.ToBoolean(context.GetInput("hiderequestfromlogfile"), true))
			{
				domTreeDriver.JX(true);
			}
			PropertyDictionary array = null;
			if (useJWT)
			{
				int validityTime;
				// jwt_validity_time defaults to 3600 when the input is not given.
				validityTime = AttributeMatcher.ParseInt(context.GetInput("jwt_validity_time"), 3600);
				domTreeDriver.Jk(validityTime);
				domTreeDriver.Jb(context.GetInput("jwt_cert_store_password"));
				domTreeDriver.Jr(context.GetInput("jwt_cert_subject"));
				domTreeDriver.JJ(context.GetInput("jwt_subject"));

				domTreeDriver.p("https://www.googleapis.com/oauth2/v3/token");
				domTreeDriver.JQ("https://www.googleapis.com/oauth2/v3/token");
				domTreeDriver.JL("RSA-SHA256");
				domTreeDriver.JW(conn.SX("OfflineTestJWTTick", 0));

				// Add scopes
				string scope = conn.GetConnectionProperty("scope");
				// The connection-level scope property takes precedence, and the scope input is
				// read only when that property is empty; an empty result is not passed on.
				if (AttributeMatcher.IsNullOrEmpty(scope))
				{
					scope = context.GetInput("scope");
				}
				if (!AttributeMatcher.IsNullOrEmpty(scope))
				{
					domTreeDriver.Jf(scope);
				}

				// if we will use the json that contains key and certificate to generate the jwt
				if (AttributeMatcher.ToBoolean(context.GetInput("use_google_json_key"), false))
				{
					// ConfigureCertStore turns GOOGLEJSONBLOB into PEMKEY_BLOB and GOOGLEJSON into
					// PEMKEY_FILE, so useContent is true only for the blob form.
					bool useContent = AttributeMatcher.EqualsIgnoreCase(context.GetInput("jwt_cert_store_type"), "PEMKEY_BLOB");
					// tell driver to only get the service_account_id from the json file.
					JwtKeyLoader jsonParser = new JwtKeyLoader(domTreeDriver, context.GetInput("jwt_cert_store"), useContent);
					jsonParser.LoadServiceAccountKey();
				}
				else
				{
					// Without use_google_json_key, the store type and store are handed on exactly
					// as given.
					domTreeDriver.Ja(context.GetInput("jwt_cert_store_type"));
					domTreeDriver.Jh(context.GetInput("jwt_cert_store"));
				}

				OAuthFlowHelper.o(domTreeDriver, context, true);
			}
			else
			{
				// The metadata path sends no client credentials of its own, and it ends with
				// return, so the shared output code below never runs for it.
				if (AttributeMatcher.EqualsIgnoreCase(authScheme, "GCPInstanceAccount"))
				{
					HttpRequest driver = new HttpRequest(context.GetInput(), DataTypeConverter.GetLogger(context));
					driver.SetUrl("http://metadata.google.internal/computeMetadata/v1/instance/service-accounts/default/token");
					driver.SetContentType("application/json");
					driver.f("application/json");
					driver.AddHeader("Metadata-Flavor", "Google");
					driver.SetMaskOutputs(true);
					driver.xs("access_token,refresh_token");
					HttpCall req = new HttpCall(driver, true);
					try
					{
						string ret = new HttpResponseReader().n(req);
						JsonParser reader = new JsonParser();
						reader.L(true);
						reader.SetText(ret);
						reader.U();

						// access_token and expires_in are read by JSON path and unescaped, and are
						// then written as authtoken and expires_in.
						reader.w("/json/access_token");
						string token = AttributeMatcher.DecodeEscapes(reader.p(), true);
						reader.w("/json/expires_in");
						string expiresIn = AttributeMatcher.DecodeEscapes(reader.p(), true);

						context.SetOutput("authtoken", token);
						context.SetOutput("expires_in", expiresIn);
						context.PushRecord();
						context.AddMessage("Google authentication", null);
						return;
					}
					catch (HttpStatusException)
					{
						// special case for driver exceptions
						throw;
					}
					catch (System.Exception e)
					{
						// A HttpStatusException is rethrown unchanged, and any other exception is
						// wrapped as a CoreException ParseException carrying the original message.
						throw new ParseException("CoreException", AttributeMatcher.GetMessage(e));
					}
					finally
					{
						// Any exception from this closing call is ignored so that it cannot
						// replace the return or the exception above.
						try
						{
							req.o();
						}
						catch (System.Exception)
						{}
					}
				}

				domTreeDriver.p("https://accounts.google.com/o/oauth2/token");

				// authmode defaults to Web and is upper-cased, so "app" and "App" both select APP
				// mode.
				string sAuthMode = AttributeMatcher.Coalesce(context.GetInput("authmode"), "Web").ToUpper();
				// The PKCE settings are applied before the mode is chosen, so they hold in both
				// APP and web mode.
				if (useOauthPKCE)
				{
					domTreeDriver.dJ(true);
					domTreeDriver.df("SHA256");
				}
				// APP mode reuses the authorization URL parameters from GoogleAuthorizationSetup,
				// and an empty callback_url falls back to the local loopback address.
				if (sAuthMode.Equals("APP"))
				{
					GoogleAuthorizationSetup.ApplyAuthorizationParams(domTreeDriver, context);
					string callbackURL = context.GetInput("callback_url");
					if (AttributeMatcher.IsNullOrEmpty(callbackURL))
					{
						callbackURL = "http://127.0.0.1/";
					}
					domTreeDriver.m(callbackURL);
					OAuthFlowHelper.T(domTreeDriver, context, true, 1);
				}
				else
				{
					// Web mode passes code, refreshToken and redirect_uri through unchecked; only
					// the PKCE verifier is validated below.
					domTreeDriver.f(context.GetInput("code"));
					domTreeDriver.Jm(context.GetInput("refreshToken"));

					domTreeDriver.m(context.GetInput("redirect_uri"));

					if (useOauthPKCE)
					{
						// set the PKCEVerifier
						domTreeDriver.dv(context.GetInput("PKCEVerifier"));

						// check for the required PKCEVerifier
						if (AttributeMatcher.IsNullOrEmpty(domTreeDriver.uK()))
						{
							// The verifier is read back after being set, so an empty PKCEVerifier
							// input raises this error before any exchange is attempted.
							throw GoogleAuthMessages.CreateException("GetOAuthAccessTokenException", "A PKCEVerifier is required when calling the GetOAuthAccessToken procedure with the OAuthPKCE AuthScheme.", System.Array.Empty<object>());
						}
					}

					OAuthFlowHelper.T(domTreeDriver, context, true, 0);
				}
			}

			string accessToken;
			accessToken = domTreeDriver.v();
			string refreshToken2;
			refreshToken2 = domTreeDriver.qC();
			array = domTreeDriver.ua();
			if (array != null && array.D() > 0)
			{
				IDataValueProvider iterator = array.GetKeys();
				while (iterator.HasValue())
				{
					string key;
					key = (string)iterator.GetValue();
					key = key.ToLower();
					// Keys are lower-cased before comparison, so "Refresh_Token" or "EXPIRES_IN"
					// in the response fields also match.
					if (key.Equals("refresh_token"))
					{
						context.SetOutput("refresh_token", (string)array.Get(key));
					}

					if (key.Equals("expires_in"))
					{
						context.SetOutput("expires_in", (string)array.Get(key));
					}
				}
			}
			// An empty token is an error only on the JWT path; an exchange that yields no token
			// still outputs an empty authtoken.
			if (AttributeMatcher.IsNullOrEmpty(accessToken) & useJWT)
			{
				throw GoogleAuthMessages.CreateException("GetOAuthAccessTokenException", "No access token received. Check that your scopes correct and space-separated. Current scopes: '{0}'", new object[] { domTreeDriver.qS() });
			}
			context.SetOutput("authtoken", accessToken);
			// This is set after the loop above, so a non-empty refresh token here takes the place
			// of any refresh_token taken from the response fields.
			if (!AttributeMatcher.IsNullOrEmpty(refreshToken2))
			{
				context.SetOutput("refresh_token", refreshToken2);
			}
			context.PushRecord();

			context.AddMessage("Google authentication", null);
		}

		public GoogleAccessTokenRequest()
		{
		}
	}
}
