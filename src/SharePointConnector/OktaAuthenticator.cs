/*
 * Gets a SAML response through the OKTA authentication API. FormatValue first returns any
 * OKTA_SAML_RESPONSE cached in the connection's ConfigStore. Otherwise it builds one masked
 * HttpRequest and posts the credentials to /api/v1/authn on the login URL's authority. That call
 * yields either a session token directly or a state token plus enrolled factors and policies. In
 * the second case VerifyFactor posts the MFA pass code to the chosen factor's verify link. The
 * session token is then exchanged at the full login URL for a page that
 * ProviderSettings.ExtractAssertion reads. Only responses reached through MFA are cached.
 */
namespace SharePointConnector
{
	using System;

	internal class OktaAuthenticator : IFormatter
	{
		private readonly string authority;
		private readonly string apiToken;
		private readonly string loginUrl;
		private readonly string password;
		private readonly string user;
		private readonly ConnectionContext2 connection;
		/// <summary>
		/// Set from /json/expiresAt only when StartSession receives a session token directly.
		/// </summary>
		private DateTimeValue2 expiresAt;
		private readonly string mfaType;
		private readonly string passCode;
		private readonly bool rememberDevice;

		/// <summary>
		/// The login URL comes from OktaAppEmbedLink, AppEmbedLink or IdpUrl, with SSOLoginUrl as
		/// fallback. SSOProperties is parsed again inside the other constructor.
		/// </summary>
		public OktaAuthenticator(ConnectionContext2 connection) : this(ProviderSettings.GetSsoLoginUrl(connection, ProviderSettings.ReadSsoProperties(connection), AuthMode.Okta), connection)
		{
		}

		public OktaAuthenticator(string loginUrl, ConnectionContext2 connection)
		{
			this.connection = connection;
			var settings = ProviderSettings.ReadSsoProperties(connection);
			this.loginUrl = loginUrl;
			if (AttributeMatcher.IsNullOrEmpty(this.loginUrl))
			{
				throw new ParseException("OKTA", "The SSO Login URL must be specified when using OKTA.");
			}

			try
			{
				// Only the authority of the login URL is kept for API calls, while the full URL is
				// still used for the token exchange. A parse failure is rethrown as
				// ProviderException carrying the original message.
				this.authority = new UriParts(this.loginUrl).GetAuthority();
			}
			catch (Exception ex)
			{
				throw new ProviderException(AttributeMatcher.GetMessage(ex));
			}

			// OktaApiToken wins over APIToken. When both are empty, SendRequest sends no SSWS
			// value.
			this.apiToken = AttributeMatcher.Coalesce(settings.o("OktaApiToken"), settings.o("APIToken"));
			this.user = ProviderSettings.GetUserName(connection, settings);
			this.password = ProviderSettings.GetPassword(connection, settings);
			if (AttributeMatcher.IsNullOrEmpty(this.user))
			{
				throw LocalizedErrors.CreateException("OKTA", "User is required when using OKTA authentication scheme!");
			}

			if (AttributeMatcher.IsNullOrEmpty(this.password))
			{
				throw LocalizedErrors.CreateException("OKTA", "Password is required when using OKTA authentication scheme!");
			}

			// Defaults to OktaVerify. FindFactor recognizes OktaVerify, GoogleAuthenticator, Email
			// and SMS, ignoring case.
			this.mfaType = AttributeMatcher.Coalesce(settings.o("MFAType"), "OktaVerify");
			this.passCode = ProviderSettings.GetMfaPassCode(connection, settings);
			this.rememberDevice = ProviderSettings.GetMfaRememberDevice(connection, settings);
		}

		public string FormatValue(ConnectionContext context)
		{
			// A cached value short-circuits the whole login with no network call.
			if (!AttributeMatcher.IsNullOrEmpty((string)OktaAuthenticator.GetStoredValue(this.connection.HK(), "OKTA_SAML_RESPONSE")))
			{
				return (string)OktaAuthenticator.GetStoredValue(this.connection.HK(), "OKTA_SAML_RESPONSE");
			}

			var request = this.CreateRequest();
			var state = this.StartSession(request);
			string text;
			bool flag = false;
			// A null sessionToken means StartSession took the state-token branch, so a factor must
			// be verified first.
			if (state.sessionToken == null)
			{
				text = this.VerifyFactor(request, state);
				flag = true;
			}
			else
			{
				text = state.sessionToken;
			}

			var text2 = AttributeMatcher.yN(this.ExchangeSessionToken(request, text, this.loginUrl));
			// Only the MFA path stores its result. A later call on the same store skips MFA, while
			// logins without MFA run in full each time.
			if (flag)
			{
				OktaAuthenticator.SetStoredValue(this.connection.HK(), "OKTA_SAML_RESPONSE", text2);
			}

			return text2;
		}

		private static object GetStoredValue(ConfigStore store, string key)
		{
			// The key is absent when juu returns null. The cast throws InvalidCastException if
			// another type is stored under the key.
			var holder = (OktaAuthenticator.StoredValueHolder)store.juu(key);
			if (holder != null)
			{
				return holder.Value;
			}

			return null;
		}

		private static void SetStoredValue(ConfigStore store, string key, object value)
		{
			// An existing holder is reused and handed back to VW, so anyone holding that object
			// sees the new value.
			var holder = (OktaAuthenticator.StoredValueHolder)store.juu(key);
			if (holder == null)
			{
				holder = new OktaAuthenticator.StoredValueHolder();
			}

			holder.Value = value;
			store.VW(key, holder);
		}

		private OktaAuthenticator.SessionState StartSession(HttpRequest request)
		{
			var text = this.SendRequest("https://" + this.authority + "/api/v1/authn", this.BuildAuthBody(), "POST", request);
			var reader = new JsonParser();
			reader.L(true);
			reader.SetText(text);
			reader.U();
			// The empty catch selects the branch. Any exception in this block, including a failed
			// expiresAt parse, sends control to the state-token path below. A success returns a
			// SessionState whose stateToken is null.
			try
			{
				reader.w("/json/sessionToken");
				var text2 = AttributeMatcher.DecodeEscapes(reader.p(), true);
				reader.w("/json/expiresAt");
				if (!AttributeMatcher.IsNullOrEmpty(AttributeMatcher.DecodeEscapes(reader.p(), true)))
				{
					this.expiresAt = DateTimeValue2.G(AttributeMatcher.DecodeEscapes(reader.p(), true));
				}

				return new OktaAuthenticator.SessionState(null, text2);
			}
			catch (Exception)
			{
			}

			reader.w("/json/stateToken");
			var state = new OktaAuthenticator.SessionState(AttributeMatcher.DecodeEscapes(reader.p(), true), null);
			this.ReadFactors(state, reader);
			this.ReadPolicies(state, reader);
			return state;
		}

		private string BuildAuthBody()
		{
			var body = new JsonBodyBuilder();
			body.p(false);
			body.h("/json/username", this.user, JsonValueWriters<JsonConstants>.String);
			body.h("/json/password", this.password, JsonValueWriters<JsonConstants>.String);
			body.h("/json/options/multiOptionalFactorEnroll", "true", JsonValueWriters<JsonConstants>.Boolean);
			body.h("/json/options/warnBeforePasswordExpired", "true", JsonValueWriters<JsonConstants>.Boolean);
			// A device token is sent only when rememberDevice is on. ApplyRememberDevice checks
			// that same flag again later.
			if (this.rememberDevice)
			{
				body.h("/json/context/deviceToken", this.GetDeviceToken(), JsonValueWriters<JsonConstants>.String);
			}

			return body.ToString();
		}

		private string GetDeviceToken()
		{
			var text = "00000000";
			// When HTTPTestFile is set, the fixed fallback is returned untouched. Otherwise
			// NodeIdProvider.y's value, or the fallback if y throws, is passed through
			// NodeIdProvider.U.
			if (!AttributeMatcher.IsNullOrEmpty(this.connection.GetConnectionProperty("HTTPTestFile")))
			{
				return text;
			}

			try
			{
				text = NodeIdProvider.y();
			}
			catch (Exception)
			{
			}

			return NodeIdProvider.U(text);
		}

		private void ReadFactors(OktaAuthenticator.SessionState state, JsonParser reader)
		{
			reader.w("/json/_embedded/factors");
			int number = reader.T();
			// An MFA response with zero enrolled factors fails here, before any factor lookup.
			if (number == 0)
			{
				throw new ParseException("[OKTA MFA Login]", "No factor is enrolled in OKTA.");
			}

			// Factor indexes in the paths are 1-based and run to the count inclusive. With 2
			// factors, the paths read are [1] and [2].
			for (int i = 1; i < number + 1; i++)
			{
				reader.w(string.Concat(new object[]
				{
					"/json/_embedded/factors/[",
					i,
					"]/provider"
				}));
				var text = AttributeMatcher.DecodeEscapes(reader.p(), true);
				reader.w(string.Concat(new object[]
				{
					"/json/_embedded/factors/[",
					i,
					"]/factorType"
				}));
				var text2 = AttributeMatcher.DecodeEscapes(reader.p(), true);
				reader.w(string.Concat(new object[]
				{
					"/json/_embedded/factors/[",
					i,
					"]/_links/verify/href"
				}));
				var text3 = AttributeMatcher.DecodeEscapes(reader.p(), true);
				state.factors.Add(new OktaAuthenticator.MfaFactor(text, text2, text3));
			}
		}

		private void ReadPolicies(OktaAuthenticator.SessionState state, JsonParser reader)
		{
			// Policies are optional. Each child's pair from o and p becomes a map entry, which is
			// where ApplyRememberDevice finds allowRememberDevice.
			if (reader.a("/json/_embedded/policy"))
			{
				reader.w("/json/_embedded/policy");
				int number = reader.T();
				for (int i = 1; i < number + 1; i++)
				{
					reader.w("/json/_embedded/policy/[" + i + "]/");
					var text = reader.o();
					var text2 = AttributeMatcher.DecodeEscapes(reader.p(), true);
					state.policies.MI(text, text2);
				}
			}
		}

		private string VerifyFactor(HttpRequest request, OktaAuthenticator.SessionState state)
		{
			string result = null;
			var factor = this.FindFactor(state);
			if (factor == null)
			{
				throw new ParseException("[OKTA MFA Login]", "Unable to find the specified MFAType:" + this.mfaType);
			}

			var text = "";
			// The factor's verifyUrl may be changed in place before it is used below.
			this.ApplyRememberDevice(factor, state);
			string text2;
			try
			{
				text = this.SendRequest(factor.verifyUrl, this.BuildVerifyBody(state, this.passCode), "POST", request);
			}
			catch (ParseException ex)
			{
				// When the error text contains E0000068, the verify call is repeated once with an
				// empty pass code. Any other ParseException propagates unchanged.
				if (ex.J().Contains("E0000068"))
				{
					text = this.SendRequest(factor.verifyUrl, this.BuildVerifyBody(state, ""), "POST", request);
				}
				else
				{
					throw;
				}
			}

			var reader = new JsonParser();
			try
			{
				reader.L(true);
				reader.SetText(text);
				reader.U();
				// MFA_CHALLENGE status raises the reconnect-with-MFAPassCode error. The
				// sessionToken is read only when a status field exists, and an empty result fails
				// with "Unable to initiate MFA challenge".
				if (reader.y("/json/status"))
				{
					if (AttributeMatcher.EqualsIgnoreCase(AttributeMatcher.DecodeEscapes(reader.p(), true), "MFA_CHALLENGE"))
					{
						throw LocalizedErrors.CreateException("[OKTA MFA Login]", "MFA challenge initiated. We could not retrieve an access token, but we have executed a request for your MFA code. Please check your MFA device, extract the pass code and re-initiate the connection with pass code provided via MFAPassCode connection property.");
					}

					if (reader.y("/json/sessionToken"))
					{
						result = AttributeMatcher.DecodeEscapes(reader.p(), true);
					}
				}

				if (AttributeMatcher.IsNullOrEmpty(result))
				{
					throw new ParseException("[OKTA MFA Login]", "Unable to initiate MFA challenge.");
				}

				text2 = result;
			}
			finally
			{
				reader.Dispose();
			}

			return text2;
		}

		private string BuildVerifyBody(OktaAuthenticator.SessionState state, string code)
		{
			var body = new JsonBodyBuilder();
			body.p(false);
			body.h("/json/stateToken", state.stateToken, JsonValueWriters<JsonConstants>.String);
			body.h("/json/passCode", code, JsonValueWriters<JsonConstants>.String);
			return body.ToString();
		}

		private void ApplyRememberDevice(OktaAuthenticator.MfaFactor factor, OktaAuthenticator.SessionState state)
		{
			// The policy value defaults to false when absent. Both flags must be true, and &
			// evaluates both operands, which for bools gives the same result as &&.
			bool allowRememberDevice = AttributeMatcher.ToBoolean(state.policies.D("allowRememberDevice"), false);
			if (this.rememberDevice & allowRememberDevice)
			{
				// The separator is "&" or "?" depending on AttributeMatcher.Ia(verifyUrl, "?",
				// true). Then "rememberDevice=true" is appended.
				factor.verifyUrl = factor.verifyUrl + (AttributeMatcher.Ia(factor.verifyUrl, "?", true) ? "&" : "?") + "rememberDevice=true";
			}
		}

		// <summary>
		// Exchange OKTA Short-lived session token to OKTA_SAML_RESPONSE via USAF SSO.
		// </summary>
		// <param name="request">HTTP RequestPacket</param>
		// <param name="sessionToken">sessionToken</param>
		// <param name="url">https://[domain].okta.com/login/sessionCookieRedirect</param>
		// <returns></returns>
		private string ExchangeSessionToken(HttpRequest request, string sessionToken, string url)
		{
			// A GET with no body. The session token is placed into the URL through the
			// "{0}?sessionToken={1}" format, and the assertion is extracted from the returned
			// page.
			return ProviderSettings.ExtractAssertion(this.SendRequest(AttributeMatcher.DX("{0}?sessionToken={1}", new string[]
			{
				url,
				sessionToken
			}), null, "GET", request));
		}

		private string SendRequest(string url, string text, string method, HttpRequest request)
		{
			request.SetUrl(url);
			// The scheme is set to "None" on every call, so an SSWS API token is the only
			// credential value attached.
			request.y("None");
			if (!AttributeMatcher.IsNullOrEmpty(this.apiToken))
			{
				request.s("SSWS " + this.apiToken);
			}

			var call = new HttpCall(request, true);
			// Body and JSON content type are set only when there is text, so the GET exchange
			// carries neither.
			if (!AttributeMatcher.IsNullOrEmpty(text))
			{
				call.n(text);
				request.SetContentType("application/json");
			}

			string result;
			try
			{
				result = new HttpResponseReader().D(call, method);
			}
			finally
			{
				// Exceptions from call.o() are swallowed, so they cannot replace either the result
				// or an exception already thrown by the read.
				try
				{
					call.o();
				}
				catch (Exception)
				{
				}
			}

			return result;
		}

		private OktaAuthenticator.MfaFactor FindFactor(OktaAuthenticator.SessionState state)
		{
			var text = "";
			string text2 = "";
			// Mapping: OktaVerify gives totp/OKTA, GoogleAuthenticator gives totp/GOOGLE, Email
			// gives email/OKTA and SMS gives sms/OKTA. Any other value leaves both strings empty,
			// so only a factor with an empty type and provider could match.
			if (AttributeMatcher.EqualsIgnoreCase(this.mfaType, "OktaVerify"))
			{
				text = "token:software:totp";
				text2 = "OKTA";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(this.mfaType, "GoogleAuthenticator"))
			{
				text = "token:software:totp";
				text2 = "GOOGLE";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(this.mfaType, "Email"))
			{
				text = "email";
				text2 = "OKTA";
			}
			else if (AttributeMatcher.EqualsIgnoreCase(this.mfaType, "SMS"))
			{
				text = "sms";
				text2 = "OKTA";
			}

			// Factors are scanned in enrollment order, and the first match wins.
			for (int i = 0; i < state.factors.GetCount(); i++)
			{
				var factor = state.factors.Get(i);
				if (AttributeMatcher.EqualsIgnoreCase(text, factor.factorType) && AttributeMatcher.EqualsIgnoreCase(factor.provider, text2))
				{
					return factor;
				}
			}

			return null;
		}

		private HttpRequest CreateRequest()
		{
			var request = DataTypeConverter.uD(this.connection);
			// Error message and code are looked up at /json/errorSummary and /json/errorCode for
			// every call made with this request.
			var errorPaths = new ValueMap<string, string[]>();
			errorPaths.MI("errormessagepath", new string[]
			{
				"/json/errorSummary"
			});
			errorPaths.MI("errorcodepath", new string[]
			{
				"/json/errorCode"
			});
			request.AddErrorPaths(errorPaths);
			string[] items = new string[]
			{
				"sessionToken",
				"JSESSIONID",
				"stateToken",
				"X-UserToken",
				"deviceToken"
			};
			// The same five names are marked sensitive for both inputs and outputs, with both
			// masks enabled.
			AttributeMatcher.Dc<string>(request.GetSensitiveOutputs(), items);
			AttributeMatcher.Dc<string>(request.GetSensitiveInputs(), items);
			request.SetMaskInputs(true);
			request.SetMaskOutputs(true);
			return request;
		}

		/// <summary>
		/// StartSession sets exactly one of the two tokens. The factors and policies lists are
		/// filled only when stateToken is set.
		/// </summary>
		internal sealed class SessionState
		{
			public readonly string sessionToken;
			public readonly string stateToken;
			public ItemList<OktaAuthenticator.MfaFactor> factors;
			public ValueMap<string, string> policies;
			public SessionState(string stateToken, string sessionToken)
			{
				this.stateToken = stateToken;
				this.sessionToken = sessionToken;
				this.factors = new ItemList<OktaAuthenticator.MfaFactor>();
				this.policies = new ValueMap<string, string>();
			}
		}

		internal sealed class MfaFactor
		{
			public readonly string provider;
			public readonly string factorType;
			/// <summary>
			/// Left writable because ApplyRememberDevice appends a query parameter to it.
			/// </summary>
			public string verifyUrl;
			public MfaFactor(string provider, string factorType, string verifyUrl)
			{
				this.provider = provider;
				this.factorType = factorType;
				this.verifyUrl = verifyUrl;
			}
		}

		/// <summary>
		/// ClearValue nulls the value, so the next FormatValue finds nothing cached and logs in
		/// again.
		/// </summary>
		private sealed class StoredValueHolder : IStorage
		{
			public object Value;
			public void ClearValue()
			{
				this.Value = null;
			}
		}
	}
}
