/*
 * Gets a SAML assertion from a CROWD identity provider in three steps that share one HttpRequest
 * field. GetCookieName asks the CROWD REST API for the SSO cookie name, using application
 * credentials. GetSsoToken creates a user session and returns its token, recording its expiry.
 * RequestSamlResponse sends a SAML AuthnRequest to SSOLoginUrl with that cookie attached.
 * FormatValue runs them in exactly this order, and each step resets the shared request's URL and
 * the value passed to request.s. Settings come from the properties node, with connection
 * properties as fallback for app name, app password and ACS URL.
 */
namespace SharePointConnector
{
	using System;

	internal class CrowdAuthenticator : IFormatter
	{
		private readonly ConnectionContext2 connection;

		private readonly ConnectionContext context;

		/// <summary>
		/// JSON node read through jlu for keys such as SSOLoginUrl, SSOUser, SSOPassword, AppName,
		/// ACSUrl, url and SamlInstant.
		/// </summary>
		private readonly JsonNodeBuilder properties;

		/// <summary>
		/// One request object is reused by all three steps, so anything a step does not reset
		/// carries over into the next.
		/// </summary>
		private HttpRequest request;

		private PropertyDictionary responseHeaders;

		/// <summary>
		/// Filled by GetSsoToken from the session response's "expiry-date". long.Parse throws if
		/// that value is null or not an integer.
		/// </summary>
		private long expiryDate;

		public string FormatValue(ConnectionContext value)
		{
			var text = this.GetCookieName();
			var text2 = this.GetSsoToken();
			// The cookie name is fetched first because GetCookieName checks AppName and
			// AppPassword and throws before any user session is created.
			return AttributeMatcher.yN(this.RequestSamlResponse(text, text2));
		}

		// <summary>
		// Construct a CROWD AuthScheme SAML Request to the appropriate URL.
		// </summary>
		// <param name="cookieName">CROWD cookie name.</param>
		// <param name="token">a CROWD sso token.</param>
		// <returns>Encoded SAML response from CROWD IdP.</returns>
		private string RequestSamlResponse(string cookieName, string token)
		{
			var text = "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_{0}\" Version=\"2.0\" IssueInstant=\"{1}\" Destination=\"{2}\" ProtocolBinding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" AssertionConsumerServiceURL=\"{3}\"><saml:Issuer>{4}</saml:Issuer></samlp:AuthnRequest>";
			// IssueInstant defaults to the current time in yyyy-MM-dd'T'HH:mm:ssZ form. A
			// SamlInstant property, when present, is used instead.
			var text2 = DateTimeValue2.D().jSI("yyyy-MM-dd'T'HH:mm:ssZ");
			text2 = AttributeMatcher.Coalesce(this.properties.jlu("SamlInstant"), text2);
			// Placeholders: {0} is AttributeMatcher.K's value after a "_" prefix, {1} the instant,
			// {2} Destination (SSOLoginUrl) and {3} the ACS URL. For {3}, the SSOExchangeUrl
			// connection property takes precedence over ACSUrl. {4} is the Issuer, taken from the
			// url property.
			var text3 = AttributeMatcher.DX(text, new string[]
			{
				AttributeMatcher.K(),
				text2,
				this.properties.jlu("SSOLoginUrl"),
				AttributeMatcher.Coalesce(this.connection.GetConnectionProperty("SSOExchangeUrl"), this.properties.jlu("ACSUrl")),
				this.properties.jlu("url")
			});
			// The filled AuthnRequest is not sent as-is. It goes through CompressionCodec and
			// AttributeMatcher.yI, then AttributeMatcher.DS, before it becomes the SAMLRequest
			// query value on SSOLoginUrl.
			var writer = new CompressionCodec();
			writer.x(0);
			writer.SetInput(text3);
			writer.y();
			var text4 = AttributeMatcher.yI(writer.D());
			var text5 = this.properties.jlu("SSOLoginUrl") + "?SAMLRequest=" + AttributeMatcher.DS(text4);
			this.request.SetUrl(text5);
			// Passing null to s replaces the Basic value GetSsoToken left on the shared request.
			// The cookie name and token are then given to request.L.
			this.request.s(null);
			this.request.L(cookieName, token);
			var call = new HttpCall(this.request);
			var text6 = new HttpClient().n(call);
			// Headers of this final response are kept in responseHeaders. Only the body is
			// searched for the assertion.
			this.responseHeaders = call.i();
			return ProviderSettings.ExtractAssertion(text6);
		}

		// <summary>
		// Retrieve a CROWD sso token from a CROWD appliction.
		// </summary>
		// <returns>CROWD sso token as a string.</returns>
		private string GetSsoToken()
		{
			var body = new JsonBodyBuilder();
			body.h("/json/username", this.properties.jlu("SSOUser"), JsonValueWriters<JsonConstants>.String);
			body.h("/json/password", this.properties.jlu("SSOPassword"), JsonValueWriters<JsonConstants>.String);
			this.request.SetUrl(CrowdAuthenticator.GetBaseUrl(this.properties.jlu("SSOLoginUrl")) + "/crowd/rest/usermanagement/1/session");
			// Basic credentials are AppName:AppPassword, each read from properties first and then
			// from SSOAppName or SSOAppPassword. These are the same pair GetCookieName already
			// checked for emptiness.
			this.request.s("Basic " + AttributeMatcher.yR(AttributeMatcher.Coalesce(this.properties.jlu("AppName"), this.connection.GetConnectionProperty("SSOAppName")) + ":" + AttributeMatcher.Coalesce(this.properties.jlu("AppPassword"), this.connection.GetConnectionProperty("SSOAppPassword"))));
			var call = new HttpCall(this.request);
			call.n(body.ToString());
			var response = new HttpClient().h(call);
			// expiry-date is read before the token, so a session response without a numeric expiry
			// fails here even if it carries a token.
			this.expiryDate = long.Parse(this.ReadJsonValue(response, "expiry-date"));
			return this.ReadJsonValue(response, "token");
		}

		// <summary>
		// Get the CROWD cookie name.
		// </summary>
		// <returns>CROWD cookie name.</returns>
		private string GetCookieName()
		{
			var text = AttributeMatcher.Coalesce(this.properties.jlu("AppName"), this.connection.GetConnectionProperty("SSOAppName"));
			var text2 = AttributeMatcher.Coalesce(this.properties.jlu("AppPassword"), this.connection.GetConnectionProperty("SSOAppPassword"));
			// Both application credentials are required. Either one missing throws a localized
			// exception before any request is sent.
			if (AttributeMatcher.IsNullOrEmpty(text))
			{
				throw LocalizedErrors.CreateException("CROWD", "AppName is required in SSOProperties when using CROWD auth scheme!");
			}

			if (AttributeMatcher.IsNullOrEmpty(text2))
			{
				throw LocalizedErrors.CreateException("CROWD", "AppPassword is required in SSOProperties when using CROWD auth scheme!");
			}

			this.request.SetUrl(CrowdAuthenticator.GetBaseUrl(this.properties.jlu("SSOLoginUrl")) + "/crowd/rest/usermanagement/1/config/cookie");
			this.request.s("Basic " + AttributeMatcher.yR(text + ":" + text2));
			var call = new HttpCall(this.request);
			var text3 = new HttpClient().n(call);
			return this.ReadJsonValue(text3, "name");
		}

		private string ReadJsonValue(string json, string name)
		{
			var handler = new ErrorHandler(this.context);
			handler.v(true);
			handler.D(null, "/json", true);
			handler.a(json);
			// Both REST responses are read through the same handler setup. The named field is
			// taken from the first node returned for the /json path.
			return handler.L().Get(0).jlu(name);
		}

		/// <summary>
		/// Any parsing exception is swallowed and the empty string is returned. A bad SSOLoginUrl
		/// then makes the REST URL just the path, such as
		/// "/crowd/rest/usermanagement/1/config/cookie".
		/// </summary>
		private static string GetBaseUrl(string url)
		{
			var empty = string.Empty;
			try
			{
				var parts = new UriParts(url);
				empty = parts.GetScheme() + "://" + parts.GetHost() + ":" + parts.GetPort();
			}
			catch (Exception)
			{
			}

			return empty;
		}
	}
}
