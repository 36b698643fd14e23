namespace SharePointConnector {
    internal class FederatedAuthenticator {
        /// <summary>
        /// Gets a token from the STS with a WS-Trust Issue request carrying the user name and
        /// password, posts it to the site's /_trust/ endpoint, and returns two strings: the cookie
        /// text built from that reply's headers and the token's expiry text.
        /// </summary>
        public static string[] FetchSecurityTokens(string userName, string password, string siteUrl, JsonNodeBuilder settings, string stsUrl, string realm, EvdeFen.Sql.ILogger logger)
        {
            HttpRequest request = new HttpRequest(settings, logger);
            string host = new UriParts(siteUrl).GetHost();
            // Only the host of siteUrl is kept and the scheme is always https, so any path in the
            // given URL is dropped; /_trust/ is appended to this root later.
            siteUrl = "https://" + host;
            request.SetUrl(siteUrl);
            // Both steps share one request object, and each sets its own URL and content type on
            // it before sending.
            string tokenResponse = FederatedAuthenticator.RequestToken(request, stsUrl, realm, userName, password);
            string[] result = FederatedAuthenticator.SignIn(request, siteUrl, tokenResponse);
            return new string[]{result[0], result[1]};
        }

        private static string RequestToken(HttpRequest request, string stsUrl, string realm, string userName, string password)
        {
            // SOAP 1.2 content type, matching the envelope namespace written below.
            request.SetContentType("application/soap+xml");
            DateTimeValue2 now = DateTimeValue2.D();
            string format = "yyyy-MM-dd\'T\'HH:mm:sszzz";
            string created = now.jSI(format);
            now = now.D(5);
            string expires = now.jSI(format);
            TextBuffer envelope = new TextBuffer();
            envelope.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            envelope.Append("\r\n<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
            envelope.Append("\r\n  <s:Header>");
            envelope.Append("\r\n    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>");
            envelope.Append("\r\n    <a:ReplyTo>");
            envelope.Append("\r\n      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>");
            envelope.Append("\r\n    </a:ReplyTo>");
            envelope.Append("\r\n    <a:To s:mustUnderstand=\"1\">").Append(stsUrl).Append("</a:To>");
            envelope.Append("\r\n    <o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            envelope.Append("\r\n      <u:Timestamp Id=\"Timestamp\">");
            envelope.Append("\r\n        <u:Created>").Append(created).Append("</u:Created>");
            envelope.Append("\r\n        <u:Expires>").Append(expires).Append("</u:Expires>");
            envelope.Append("\r\n      </u:Timestamp>");
            envelope.Append("\r\n      <o:UsernameToken>");
            envelope.Append("\r\n        <o:Username>").Append(AttributeMatcher.Dh(userName)).Append("</o:Username>");
            envelope.Append("\r\n        <o:Password>").Append(AttributeMatcher.Dh(password)).Append("</o:Password>");
            envelope.Append("\r\n      </o:UsernameToken>");
            envelope.Append("\r\n    </o:Security>");
            envelope.Append("\r\n  </s:Header>");
            envelope.Append("\r\n  <s:Body>");
            envelope.Append("\r\n    <t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
            envelope.Append("\r\n      <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">");
            envelope.Append("\r\n        <a:EndpointReference>");
            envelope.Append("\r\n          <a:Address>").Append(realm).Append("</a:Address>");
            envelope.Append("\r\n        </a:EndpointReference>");
            envelope.Append("\r\n      </wsp:AppliesTo>");
            envelope.Append("\r\n      <t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>");
            envelope.Append("\r\n      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>");
            envelope.Append("\r\n    </t:RequestSecurityToken>");
            envelope.Append("\r\n  </s:Body>");
            envelope.Append("\r\n</s:Envelope>");
            HttpCall call = new HttpCall(request);
            call.n(envelope.ToString());
            // HttpCall reads the URL from the shared request only when it sends, so this must stay
            // before the send below.
            request.SetUrl(stsUrl);
            request.SetMaskInputs(true);
            HttpClient client = new HttpClient();
            return client.D(call, "POST");
        }

        /// <summary>
        /// Both the Assertion and Lifetime/Expires must be present. If either is missing, a SOAP
        /// fault's detail text becomes the ParseException message, and without a fault a generic
        /// credentials message is used.
        /// </summary>
        private static string[] SignIn(HttpRequest request, string siteUrl, string response)
        {
            IncrementalXmlParser reader = new IncrementalXmlParser();
            reader.FeedText(response);
            if (!reader.HasElement("/Envelope/Body/RequestSecurityTokenResponse/RequestedSecurityToken/Assertion"))
            {
                if (reader.HasElement("/Envelope/Body/Fault/Detail/Text"))
                {
                    reader.Select("/Envelope/Body/Fault/Detail/Text");
                    throw new ParseException("500", reader.h());
                }

                throw new ParseException("500", "0 Unrecognized response when getting Federated Active Directory authentication, please check your credentials.");
            }

            if (!reader.HasElement("/Envelope/Body/RequestSecurityTokenResponse/Lifetime/Expires"))
            {
                if (reader.HasElement("/Envelope/Body/Fault/Detail/Text"))
                {
                    reader.Select("/Envelope/Body/Fault/Detail/Text");
                    throw new ParseException("500", reader.h());
                }

                throw new ParseException("500", "0 Unrecognized response when getting Federated Active Directory authentication, please check your credentials.");
            }

            reader.Select("/Envelope/Body/RequestSecurityTokenResponse/Lifetime/Expires");
            string expires = reader.h();
            // The whole response element is selected so that it is what gets posted as wresult.
            reader.Select("/Envelope/Body/RequestSecurityTokenResponse");
            request.SetContentType("application/x-www-form-urlencoded");
            // wresult, wctx and wa are form variables, so with no other body they go out
            // url-encoded under the content type set just above.
            request.SetUrl(siteUrl + "/_trust/");
            HttpCall call = new HttpCall(request);
            call.D("wresult", reader.w());
            call.D("wctx", siteUrl);
            call.D("wa", "wsignin1.0");
            // An error status still fills the reply headers before HttpCall throws, so failures
            // are ignored and the headers are read below. When no reply arrives at all, the
            // headers stay empty and so does the cookie text.
            try
            {
                call.Post();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Clears only the request's body and form variables; the reply headers read below
                // are kept.
                call.o();
            }

            TextBuffer cookies = new TextBuffer();
            PropertyDictionary headers = call.i();
            IDataValueProvider names = headers.GetKeys();
            int count = 0;
            while (names.HasValue())
            {
                if (count > 0)
                {
                    cookies.Append(";");
                }

                string name = AttributeMatcher.Np((string) names.GetValue());
                string value = AttributeMatcher.Np((string) headers.Get(name));
                cookies = cookies.Append(name).Append("=").Append(value);
                count++;
            }

            return new string[]{cookies.ToString(), expires};
        }
    }
}
