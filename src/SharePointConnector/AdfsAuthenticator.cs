/*
 * Gets a SAML assertion from an ADFS identity provider for the connection. The constructor
 * resolves the login URL, user and password once, from SSOProperties first and connection
 * properties second. FormatValue then takes one of two paths: forms login, which posts the
 * credentials, or Negotiate login when both credentials are empty. Both paths build a request with
 * DataTypeConverter.uD and aim it at the URL from GetLoginUrl. Both hand the response text to
 * ProviderSettings.ExtractAssertion and raise ParseException when nothing can be extracted.
 */
namespace SharePointConnector
{
	internal class AdfsAuthenticator : IFormatter
	{
		private readonly string user;

		private readonly string password;

		private readonly string loginUrl;

		private readonly string relyingParty;

		private readonly ConnectionContext2 connection;

		public AdfsAuthenticator(ConnectionContext2 connection, string relyingParty)
		{
			this.connection = connection;
			this.relyingParty = relyingParty;
			// relyingParty is checked before any settings are read, so a missing value fails with
			// ProviderException without touching SSOProperties.
			if (AttributeMatcher.IsNullOrEmpty(relyingParty))
			{
				throw new ProviderException("[ADFS] Login failed: You must provide a relyingParty for authenticating with ADFS.");
			}

			var settings = ProviderSettings.ReadSsoProperties(connection);
			this.loginUrl = ProviderSettings.GetSsoLoginUrl(connection, settings, AuthMode.Adfs);
			this.user = ProviderSettings.GetUserName(connection, settings);
			this.password = ProviderSettings.GetPassword(connection, settings);
		}

		public string FormatValue(ConnectionContext context)
		{
			// Windows login runs only when both values are null or empty. If just one is set,
			// forms login runs and the other field is posted empty.
			if (AttributeMatcher.IsNullOrEmpty(this.user) && AttributeMatcher.IsNullOrEmpty(this.password))
			{
				return this.LoginWithWindows();
			}

			return this.LoginWithForms();
		}

		private string LoginWithForms()
		{
			var request = DataTypeConverter.uD(this.connection);
			request.s(null);
			// The body is form-urlencoded. "Password" is added to the sensitive inputs while input
			// masking is on, so that field is the one marked among the three posted below.
			request.SetContentType("application/x-www-form-urlencoded");
			request.SetUrl(this.GetLoginUrl());
			request.SetRedirectMode(1);
			request.SetMaskInputs(true);
			request.GetSensitiveInputs().Add("Password");
			var call = new HttpCall(request, false);
			call.D("UserName", this.user);
			call.D("Password", this.password);
			call.D("AuthMethod", "FormsAuthentication");
			string text;
			try
			{
				text = new HttpResponseReader().h(call);
			}
			finally
			{
				// call.o() sits in finally so it runs whether the read succeeds or throws.
				call.o();
			}

			// Any response with no extractable assertion, whatever its status, ends as a
			// ParseException with an empty source.
			var assertion = ProviderSettings.ExtractAssertion(text);
			if (AttributeMatcher.IsNullOrEmpty(assertion))
			{
				throw new ParseException("", "Failed to parse SAML assertion response.");
			}

			return assertion;
		}

		private string LoginWithWindows()
		{
			var request = DataTypeConverter.uD(this.connection);
			request.SetUrl(this.GetLoginUrl());
			var text = ProviderSettings.ExtractAssertion(this.SendNegotiateRequest(request));
			if (AttributeMatcher.IsNullOrEmpty(text))
			{
				throw new ParseException("", "Failed to parse SAML assertion response.");
			}

			return text;
		}

		// <summary>
		// Get the login URL of the ADFS IdP.
		// </summary>
		// <returns>"https://IdPHost/adfs/ls/IdpInitiatedSignOn.aspx?loginToRp=https%3a%2f%2fservice.example%3a443"</returns>
		private string GetLoginUrl()
		{
			return string.Concat(this.loginUrl, "/adfs/ls/IdpInitiatedSignOn.aspx?loginToRp=", AttributeMatcher.DS(this.relyingParty));
		}

		private string SendNegotiateRequest(HttpRequest request)
		{
			request.SetRedirectMode(1);
			request.y("Negotiate");
			request.SetUserAgent("Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 10.0; WOW64; Trident/7.0; .NET4.0C; .NET4.0E)");
			// UsePlatformSecurityAPI defaults to true unless the connection property converts to
			// false. The Negotiate scheme, the fixed browser user agent and PreAuthenticate are
			// all set on the request passed in.
			request.AddOption("UsePlatformSecurityAPI=" + AttributeMatcher.Dy(AttributeMatcher.ToBoolean(this.connection.GetConnectionProperty("UsePlatformSecurityAPI"), true)));
			request.AddOption("PreAuthenticate=true");
			var call = new HttpCall(request, false);
			string result;
			try
			{
				result = new HttpResponseReader().n(call);
			}
			finally
			{
				call.o();
			}

			return result;
		}
	}
}
