/*
 * Calls the AWS STS AssumeRoleWithSAML action as a form-encoded POST and keeps the returned access
 * key, secret key, session token and expiration in fields. RequestCredentials takes the assertion,
 * the role and principal ARNs, the duration and the region from c, and an optional Policy from the
 * connection a. It sends the request, then reads each credential from the XML reply by element
 * path. The getters return the stored values, which stay null until a call has reached the parsing
 * step.
 */
using EvdeFen.Sql;
using System;
namespace SharePointConnector
{
    internal class AwsAssumeRoleWithSaml: StsClientBase
    {
        private string accessKeyId;
        private string secretAccessKey;
        private string sessionToken;
        private string expiration;
        public void RequestCredentials(IDataConnection a, JsonNodeBuilder c) {
            string text = c.jlu("SamlAssertion");
            string text2 = c.jlu("RoleARN");
            string text3 = c.jlu("PrincipalARN");
            // An empty Duration falls back to 3600 seconds; any other value is sent as given.
            string text4 = (!AttributeMatcher.IsNullOrEmpty(c.jlu("Duration"))) ? c.jlu("Duration") : "3600";
            JsonNodeBuilder errorSettings = JsonObjectFactory.T();
            AttributeMatcher.JT(errorSettings, AmazonErrorPaths.ErrorMessageXPaths, AmazonErrorPaths.ErrorCodeXPaths);
            HttpRequest request = new HttpRequest(c, a.GetLogger());
            request.f("application/xml");
            request.SetContentType("application/x-www-form-urlencoded; charset=utf-8");
            request.AddErrorPaths(errorSettings);
            HttpCall call = new HttpCall(request);
            // The finally block runs call.o() whether the request, the reply or the parsing fails.
            try {
                call.D("Action", "AssumeRoleWithSAML");
                call.D("DurationSeconds", text4);
                call.D("Version", "2011-06-15");
                call.D("RoleArn", text2);
                call.D("PrincipalArn", text3);
                call.D("SAMLAssertion", text);
                // Policy comes from the connection properties, not from c, and is added only when
                // non-empty.
                string text5 = a.GetConnectionProperty("Policy");
                if (!AttributeMatcher.IsNullOrEmpty(text5)) {
                    call.D("Policy", text5);
                }
                DateTimeValue2 date = DateTimeValue2.D();
                request.AddHeader("x-amz-date", date.jSI("yyyyMMdd'T'HHmmssZ"));
                string text6 = c.jlu("Region");
                // A Region that ToRegionKey cannot map is replaced by the result of ResolveRegion
                // before the endpoint is built.
                if (AttributeMatcher.IsNullOrEmpty(AwsRegionMapper.ToRegionKey(text6))) {
                    text6 = AwsRegionMapper.ResolveRegion(text6);
                }
                string text7 = "https://sts." + AwsRegionMapper.BuildEndpoint(text6) + "/";
                request.SetUrl(text7);
                string response = new HttpResponseReader().D(call, "POST");
                IncrementalXmlParser reader = new IncrementalXmlParser();
                reader.y(true);
                reader.FeedText(response);
                // Each credential is read by selecting its element path and passing reader.h()
                // through DecodeEscapes. A failure partway leaves the fields read so far from this
                // call and the rest from any earlier call.
                reader.Select("/AssumeRoleWithSAMLResponse/AssumeRoleWithSAMLResult/Credentials/AccessKeyId");
                this.accessKeyId = AttributeMatcher.DecodeEscapes(reader.h(), true);
                reader.Select("/AssumeRoleWithSAMLResponse/AssumeRoleWithSAMLResult/Credentials/SecretAccessKey");
                this.secretAccessKey = AttributeMatcher.DecodeEscapes(reader.h(), true);
                reader.Select("/AssumeRoleWithSAMLResponse/AssumeRoleWithSAMLResult/Credentials/SessionToken");
                this.sessionToken = AttributeMatcher.DecodeEscapes(reader.h(), true);
                reader.Select("/AssumeRoleWithSAMLResponse/AssumeRoleWithSAMLResult/Credentials/Expiration");
                this.expiration = AttributeMatcher.DecodeEscapes(reader.h(), true);
            } finally {
                call.o();
            }
        }
        public string GetAccessKeyId() {
            return this.accessKeyId;
        }
        public string GetSecretAccessKey() {
            return this.secretAccessKey;
        }
        public string GetSessionToken() {
            return this.sessionToken;
        }
        public string GetExpiration() {
            return this.expiration;
        }
    }
}
