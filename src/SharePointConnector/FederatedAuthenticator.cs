namespace SharePointConnector {
    internal class FederatedAuthenticator {
        public static string[] FetchSecurityTokens(string userName, string password, string siteUrl, JsonNodeBuilder settings, string stsUrl, string realm, EvdeFen.Sql.ILogger logger)
        {
            HttpRequest request = new HttpRequest(settings, logger);
            string host = new UriParts(siteUrl).GetHost();
            siteUrl = "https://" + host;
            request.SetUrl(siteUrl);
            string tokenResponse = FederatedAuthenticator.RequestToken(request, stsUrl, realm, userName, password);
            string[] result = FederatedAuthenticator.SignIn(request, siteUrl, tokenResponse);
            return new string[]{result[0], result[1]};
        }

        private static string RequestToken(HttpRequest request, string stsUrl, string realm, string userName, string password)
        {
            request.SetContentType("application/soap+xml");
            DateTimeValue2 now = DateTimeValue2.D();
            string format = "yyyy-MM-dd\'T\'HH:mm:sszzz";
            string created = now.jSI(format);
            now = now.D(5);
            string expires = now.jSI(format);
            TextBuffer envelope = new TextBuffer();
            envelope.jFF("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            envelope.jFF("\r\n<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
            envelope.jFF("\r\n  <s:Header>");
            envelope.jFF("\r\n    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>");
            envelope.jFF("\r\n    <a:ReplyTo>");
            envelope.jFF("\r\n      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>");
            envelope.jFF("\r\n    </a:ReplyTo>");
            envelope.jFF("\r\n    <a:To s:mustUnderstand=\"1\">").jFF(stsUrl).jFF("</a:To>");
            envelope.jFF("\r\n    <o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            envelope.jFF("\r\n      <u:Timestamp Id=\"Timestamp\">");
            envelope.jFF("\r\n        <u:Created>").jFF(created).jFF("</u:Created>");
            envelope.jFF("\r\n        <u:Expires>").jFF(expires).jFF("</u:Expires>");
            envelope.jFF("\r\n      </u:Timestamp>");
            envelope.jFF("\r\n      <o:UsernameToken>");
            envelope.jFF("\r\n        <o:Username>").jFF(AttributeMatcher.Dh(userName)).jFF("</o:Username>");
            envelope.jFF("\r\n        <o:Password>").jFF(AttributeMatcher.Dh(password)).jFF("</o:Password>");
            envelope.jFF("\r\n      </o:UsernameToken>");
            envelope.jFF("\r\n    </o:Security>");
            envelope.jFF("\r\n  </s:Header>");
            envelope.jFF("\r\n  <s:Body>");
            envelope.jFF("\r\n    <t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
            envelope.jFF("\r\n      <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">");
            envelope.jFF("\r\n        <a:EndpointReference>");
            envelope.jFF("\r\n          <a:Address>").jFF(realm).jFF("</a:Address>");
            envelope.jFF("\r\n        </a:EndpointReference>");
            envelope.jFF("\r\n      </wsp:AppliesTo>");
            envelope.jFF("\r\n      <t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>");
            envelope.jFF("\r\n      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>");
            envelope.jFF("\r\n    </t:RequestSecurityToken>");
            envelope.jFF("\r\n  </s:Body>");
            envelope.jFF("\r\n</s:Envelope>");
            HttpCall call = new HttpCall(request);
            call.n(envelope.ToString());
            request.SetUrl(stsUrl);
            request.SetMaskInputs(true);
            HttpClient client = new HttpClient();
            return client.D(call, "POST");
        }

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
            reader.Select("/Envelope/Body/RequestSecurityTokenResponse");
            request.SetContentType("application/x-www-form-urlencoded");
            request.SetUrl(siteUrl + "/_trust/");
            HttpCall call = new HttpCall(request);
            call.D("wresult", reader.w());
            call.D("wctx", siteUrl);
            call.D("wa", "wsignin1.0");
            try
            {
                call.K();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                call.o();
            }

            TextBuffer cookies = new TextBuffer();
            PropertyDictionary headers = call.i();
            IDataValueProvider names = headers.K();
            int count = 0;
            while (names.HasValue())
            {
                if (count > 0)
                {
                    cookies.jFF(";");
                }

                string name = AttributeMatcher.Np((string) names.GetValue());
                string value = AttributeMatcher.Np((string) headers.G(name));
                cookies = cookies.jFF(name).jFF("=").jFF(value);
                count++;
            }

            return new string[]{cookies.ToString(), expires};
        }
    }
}
