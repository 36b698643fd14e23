/*
 * Gets a SAML assertion from PingFederate with a WS-Trust Issue request sent over SOAP. The
 * constructor reads the login URL, credentials, a scheme and optional client-certificate settings.
 * FormatValue fills the envelope with a UsernameToken and timestamps and sends it through
 * SendSoapRequest. It returns the text of the BinarySecurityToken element. On failure, a SOAP
 * Fault's code and reason, or the exception message when there was no response, become the
 * ParseException text.
 */
namespace SharePointConnector
{
	using System;

	internal class PingFederateAuthenticator : IFormatter
	{
		private readonly string loginUrl;

		private readonly string user;

		private readonly string password;

		private readonly string relyingParty;

		private readonly ConnectionContext2 connection;

		private readonly string scheme;

		private readonly string clientCert;

		private readonly string clientCertType;

		private readonly string clientCertSubject;

		private readonly string clientCertPassword;

		public PingFederateAuthenticator(ConnectionContext2 connection, string relyingParty)
		{
			this.connection = connection;
			this.relyingParty = relyingParty;
			var settings = ProviderSettings.ReadSsoProperties(connection);
			this.loginUrl = ProviderSettings.GetSsoLoginUrl(connection, settings, AuthMode.PingFederate);
			this.scheme = AttributeMatcher.Coalesce(settings.o(""), settings.o("IdPSystemScheme"));
			// Each client-certificate setting prefers the short key and falls back to the
			// IdPSystem-prefixed key.
			this.clientCert = AttributeMatcher.Coalesce(settings.o("SSLClientCert"), settings.o("IdPSystemSSLClientCert"));
			this.clientCertType = AttributeMatcher.Coalesce(settings.o("SSLClientCertType"), settings.o("IdPSystemSSLClientCertType"));
			this.clientCertSubject = AttributeMatcher.Coalesce(settings.o("SSLClientCertSubject"), settings.o("IdPSystemSSLClientCertSubject"));
			this.clientCertPassword = AttributeMatcher.Coalesce(settings.o("SSLClientCertPassword"), settings.o("IdPSystemSSLClientCertPassword"));
			this.user = ProviderSettings.GetUserName(connection, settings);
			this.password = ProviderSettings.GetPassword(connection, settings);
		}

		public string FormatValue(ConnectionContext context)
		{
			var tokenType = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:browser";
			var array = PingFederateAuthenticator.GetTimestamps();
			// flag is true when HTTPTestFile is empty. Otherwise fixed timestamps five minutes
			// apart and a fixed message id replace the live values.
			var flag = AttributeMatcher.IsNullOrEmpty(this.connection.GetConnectionProperty("HTTPTestFile"));
			// Placeholders: {0} and {1} are Created and Expires, each followed by a literal Z. {2}
			// and {3} are the user and the password, sent as PasswordText. {4} and {6} are both
			// the relying party, as AppliesTo address and To header. {5} is the MessageID and {7}
			// the token type.
			var request = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">\n  <soap:Header>\n    <wsa:Action xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"iF2x9uA9W1rO8zVxnV_6X4bWGckk\">http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue</wsa:Action>\n    <wsa:MessageID>urn:uuid:{5}</wsa:MessageID>\n    <wsa:To soap:mustUnderstand=\"1\">{6}</wsa:To>\n    <wsse:Security xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" soap:mustUnderstand=\"1\">\n      <wsu:Timestamp xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"iHHqo9RfGQqZXBhuXUxTZGZoEvlc\">\n        <wsu:Created>{0}Z</wsu:Created>\n        <wsu:Expires>{1}Z</wsu:Expires>\n      </wsu:Timestamp>\n      <wsse:UsernameToken xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"iA7TPCWEdE5l38Q0z1SNSU8z_zSg\">\n        <wsse:Username>{2}</wsse:Username>\n        <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">{3}</wsse:Password>\n      </wsse:UsernameToken>\n    </wsse:Security>\n  </soap:Header>\n  <soap:Body xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"i8ZlrxQI7mKby70RpUUoo6JDA8rk\">\n    <wst:RequestSecurityToken xmlns:wst=\"http://docs.oasis-open.org/ws-sx/ws-trust/200512/\">\n      <wst:TokenType>{7}</wst:TokenType>\n      <wst:RequestType>http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue</wst:RequestType>\n      <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">\n        <wsa:EndpointReference xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">\n          <wsa:Address>{4}</wsa:Address>\n        </wsa:EndpointReference>\n      </wsp:AppliesTo>\n      <wst:OnBehalfOf>\n        <wsse:SecurityTokenReference xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">\n          <wsse:Reference URI=\"#iA7TPCWEdE5l38Q0z1SNSU8z_zSg\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken\" />\n        </wsse:SecurityTokenReference>\n      </wst:OnBehalfOf>\n    </wst:RequestSecurityToken>\n  </soap:Body>\n</soap:Envelope>", new object[]
			{
				flag ? array[0] : "1970-01-01T00:00:00.000",
				flag ? array[1] : "1970-01-01T00:05:00.000",
				this.user,
				this.password,
				this.relyingParty,
				flag ? AttributeMatcher.K() : "00000000-0000-0000-0000-000000000000",
				this.relyingParty,
				tokenType
			});
			var requestPacket = DataTypeConverter.uD(this.connection);
			requestPacket.SetUrl(this.loginUrl);
			requestPacket.SetContentType("application/soap+xml");
			requestPacket.SetMaskInputs(true);
			// The scheme is matched ignoring case. Only "Basic" sends user:password credentials,
			// and any other value, including empty, sets "None" and passes null to s.
			if (AttributeMatcher.EqualsIgnoreCase(this.scheme, "Basic"))
			{
				requestPacket.y("Basic");
				requestPacket.s("Basic " + AttributeMatcher.yR(this.user + ":" + this.password));
			}
			else
			{
				requestPacket.y("None");
				requestPacket.s(null);
			}

			if (!AttributeMatcher.IsNullOrEmpty(this.clientCert))
			{
				requestPacket.SetClientCert(this.clientCert);
				requestPacket.SetClientCertPassword(this.clientCertPassword);
				// An empty certificate subject becomes "*". The other three certificate values are
				// passed through as read.
				requestPacket.SetClientCertSubject(AttributeMatcher.IsNullOrEmpty(this.clientCertSubject) ? "*" : this.clientCertSubject);
				requestPacket.SetClientCertType(this.clientCertType);
			}

			string text = null;
			var value = "";
			try
			{
				text = this.SendSoapRequest(request, requestPacket);
				var reader = new IncrementalXmlParser();
				reader.FeedText(text);
				// A response without the BinarySecurityToken path leaves value empty and ends in
				// the "Assertion is null." error after the try.
				if (reader.HasElement("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/BinarySecurityToken"))
				{
					reader.Select("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/BinarySecurityToken");
					value = reader.h();
				}
			}
			catch (Exception ex)
			{
				var text2 = "";
				// Empty text means the send itself failed, so only the exception message is
				// available. A response that has text but no Fault code yields an empty message
				// inside the quotes.
				if (AttributeMatcher.IsNullOrEmpty(text))
				{
					text2 = AttributeMatcher.GetMessage(ex);
				}
				else
				{
					var faultReader = new IncrementalXmlParser();
					faultReader.FeedText(text);
					if (faultReader.HasElement("/Envelope/Body/Fault/Code/Value"))
					{
						faultReader.Select("/Envelope/Body/Fault/Code/Value");
						text2 = "Code: " + faultReader.h();
						faultReader.Select("/Envelope/Body/Fault/Reason/Text");
						text2 = text2 + ", Message:" + faultReader.h();
					}
				}

				throw new ParseException("PingFederate", "Failed to get SAMLResponse Assertion: '" + text2 + "'");
			}

			if (AttributeMatcher.IsNullOrEmpty(value))
			{
				throw new ParseException("PingFederate", "Failed to get SAMLResponse Assertion: 'Assertion is null.'");
			}

			return value;
		}

		// <summary>
		// Get timestamp and expiration from current time in UTC.
		// </summary>
		// <returns>timestamp and expiration</returns>
		protected internal static string[] GetTimestamps()
		{
			var now = DateTimeValue2.D();
			// Expires comes from adding a fixed offset to now's s() value. Both stamps use
			// millisecond precision with no zone suffix, since the envelope appends Z.
			var expires = new DateTimeValue2(now.s() + 3000000000L, false, false).jjN();
			return new string[]
			{
				now.jSI("yyyy-MM-dd'T'HH:mm:ss.fff"),
				expires.jSI("yyyy-MM-dd'T'HH:mm:ss.fff")
			};
		}

		// <summary>
		// Sends SOAP request to PingFederate as a SOAP client.
		// </summary>
		// <param name="soapRequest">SOAP request</param>
		// <param name="requestPacket">HTTP request</param>
		// <returns></returns>
		protected internal string SendSoapRequest(string soapRequest, HttpRequest requestPacket)
		{
			// The body is attached before the read, and call.o() runs in finally on both success
			// and failure.
			var call = new HttpCall(requestPacket, false);
			string text = null;
			try
			{
				call.n(soapRequest);
				text = new HttpResponseReader().h(call);
			}
			finally
			{
				call.o();
			}

			return text;
		}
	}
}
