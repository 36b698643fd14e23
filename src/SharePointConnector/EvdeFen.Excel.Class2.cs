/*
 * Handles OAuth against the Box API: running the token request in JWT app mode or in the code
 * flow, building the authorize URL, and locking a file. OAuthTokenAction prepares a
 * CodeChallengeSource and fills the JWT settings either from a JSON config read by
 * JwtCertificateReader or from separate inputs. It then runs the flow through OAuthFlowHelper and
 * writes the token outputs. LockFileAction builds a JSON lock body and sends it with the same
 * bearer and As-User headers the other actions use.
 */
namespace SharePointConnector {
    using System;
    
    internal class OAuthTokenAction : ICommand, IAuthOperation {
        
        private bool useJwt;

        /// <summary>
        /// Sets OAuthAccessToken and ExpiresIn, and OAuthRefreshToken only outside the JWT flow,
        /// then pushes the row. When the expires_in text is null, ExpiresIn becomes an empty
        /// string.
        /// </summary>
        public static void WriteTokenOutputs(ConnectionContext request, CodeChallengeSource OAuthInfo, bool useJwt) {
            request.SetOutput("OAuthAccessToken",
                OAuthInfo.v());
            string expSec = OAuthInfo.ua().Get("expires_in").ToString();
            request.SetOutput("ExpiresIn", (expSec ?? ""));
            if (!useJwt) {
                request.SetOutput("OAuthRefreshToken",
                    OAuthInfo.ua().Get("refresh_token").ToString());
            }

            // Indicate we're done
            request.PushRecord();
        }

        public CodeChallengeSource BuildTokenRequest(ConnectionContext request) {
            CodeChallengeSource OAuthInfo = CodeChallengeSource.OZ(request);

            request.GetInput();
            OAuthInfo.L("2.0");

            OAuthInfo.dL("authorization_code");
            OAuthInfo.Jn("Box Authorization Successful!");
            OAuthInfo.Jc("Box Authorization Failed!");
            return OAuthInfo;
        }

        public void Execute(ConnectionContext request) {
            JsonNodeBuilder reccordInfo = request.CreateInput();
            AttributeMatcher.CopyAttributes(request.GetInput(), reccordInfo, false);

            CodeChallengeSource OAuthInfo = this.BuildTokenRequest(request);
            // When ImpersonateUserMode is ADMIN, compared case-insensitively, the scope parameter
            // gcm is added before either flow runs.
            if (AttributeMatcher.EqualsIgnoreCase(request.GetInput("ImpersonateUserMode"), "ADMIN")) {
                OAuthInfo.ua().J("scope", "gcm");
            }
            // Enterprise App Auth enabled
            this.useJwt = AttributeMatcher.ToBoolean(request.GetInput("oauth_use_jwt"), false);

            // Enterprise App Auth setup
            if (this.useJwt) {
                OAuthInfo.Jp(true);
                OAuthInfo.Jk(30);
                OAuthInfo.p("https://api.box.com/oauth2/token");
                OAuthInfo.Ja(request.GetInput("jwt_cert_store_type"));
                OAuthInfo.Jr(request.GetInput("jwt_cert_subject"));
                OAuthInfo.dm(true);
                OAuthInfo.Jd(request.GetInput("client_id"));
                OAuthInfo.JQ("https://api.box.com/oauth2/token");

                PropertyDictionary jwtClaims = new PropertyDictionary();
                PropertyDictionary jwtHdr = new PropertyDictionary();

                jwtClaims.J(
                    "box_sub_type",
                    AttributeMatcher.Coalesce(
                        request.GetInput("OAuthJWTSubjectType"),
                        ""));

                jwtClaims.J(
                    "jti",
                    AttributeMatcher.K());

                string pathName = AttributeMatcher.Coalesce(
                    request.GetInput("jwt_cert_store"),
                    "");
                // When is_jwt_json is set, jwt_cert_store holds the JSON config (a path, or the
                // text itself when is_blob is set), and the client id, secret, private key,
                // enterprise id and key id are read from it. Otherwise each value comes from its
                // own input, and jwt_cert_store is passed to Jh.
                if (AttributeMatcher.ToBoolean(request.GetInput("is_jwt_json"), false)) {
                    JwtCertificateReader engine = new JwtCertificateReader(request, pathName);
                    ValueMap<string, string> jsonMap = engine.ReadCredentials();
                    OAuthInfo.b(jsonMap.D("clientId"));
                    OAuthInfo.r(jsonMap.D("clientSecret"));
                    OAuthInfo.Jh(jsonMap.D("privateKey"));
                    OAuthInfo.Jb(jsonMap.D(""));
                    OAuthInfo.JJ(jsonMap.D("enterpriseId"));
                    OAuthInfo.Jd(jsonMap.D("clientId"));

                    // The key id from the config is placed in the JWT header under kid.
                    jwtHdr.J("kid",
                        jsonMap.D("publicKeyId"));
                } else {
                    OAuthInfo.Jh(pathName);
                    OAuthInfo.Jb(request.GetInput("jwt_cert_store_password"));
                    OAuthInfo.JJ(request.GetInput("jwt_subject"));
                    OAuthInfo.Jd(request.GetInput("client_id"));

                    jwtHdr.J("kid", AttributeMatcher.Coalesce(
                        request.GetInput("OAuthJWTPublicKeyId"),
                        ""));
                }
                OAuthInfo.JO(jwtClaims);
                OAuthInfo.Jg(jwtHdr);
                OAuthInfo.JL("RS256");

                OAuthFlowHelper.o(
                    OAuthInfo,
                    request,
                    true);
            } else {
                // authmode defaults to WEB and is upper-cased. Only APP passes 1 to
                // OAuthFlowHelper.T; any other value passes 0.
                string inputAuthMode = AttributeMatcher.Coalesce(
                    request.GetInput("authmode"),
                    "WEB").ToUpper();
                if (!AttributeMatcher.IsNullOrEmpty(inputAuthMode) 
                        && inputAuthMode.Equals("APP")) {
                    OAuthFlowHelper.T(OAuthInfo,
                        request,
                        true,
                        1);
                }
                else {
                    OAuthFlowHelper.T(OAuthInfo,
                        request,
                        true,
                        0);
                }
            }
            WriteTokenOutputs(request, OAuthInfo, this.useJwt);
        }
        
        public string GetLookupKey() {
            return null;
        }
        
        public void OnResponseBatch(ItemList<JsonNodeBuilder> rs) {
        }
        
        public void OnResponseReceived(ConnectionContext request) {
        }
    }

    internal class GetAuthorizeUrlAction : ICommand {

        public void Execute(ConnectionContext request) {
            CodeChallengeSource OAuthInfo = CodeChallengeSource.OZ(request);

            request.SetOutput("url",
                BuildAuthorizeUrl(OAuthInfo, request));

            // Indicate we're done
            request.PushRecord();
        }

        /// <summary>
        /// Returns the URL from OAuthFlowHelper.T. Before that it sets the authorize_url input,
        /// adds scope gcm in ADMIN mode and adds a grant_type parameter when one is given.
        /// </summary>
        public String BuildAuthorizeUrl(CodeChallengeSource OAuthInfo, ConnectionContext request) {
            JsonNodeBuilder record = request.CreateInput();
            AttributeMatcher.CopyAttributes(
                request.GetInput(),
                record,
                false);

            OAuthInfo.L("2.0");
            OAuthInfo.v(request.GetInput("authorize_url"));

            if (AttributeMatcher.EqualsIgnoreCase(request.GetInput("ImpersonateUserMode"), "ADMIN")) {
                OAuthInfo.ua().J("scope", "gcm");
            }
            if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("grant_type"))) {
                OAuthInfo.ua().J("grant_type", request.GetInput("grant_type"));
            }

            return OAuthFlowHelper.T(
                OAuthInfo,
                request,
                true);
        }
        
        public string GetLookupKey() {
            return null;
        }
    }
    
    /// <summary>
    /// Locks a file by sending a lock object, with an optional expiry and a download-prevention
    /// flag, to the file's endpoint.
    /// </summary>
    internal class LockFileAction : ICommand {

        public void Execute(ConnectionContext request) {
            string fileId = request.GetInput("FileId");
            if (AttributeMatcher.IsNullOrEmpty(fileId)) {
                throw new ParseException("", "FileId is required.");
            }

            string expiresAt = request.GetInput("ExpiresAt");
            bool preventDownload = AttributeMatcher.ToBoolean(request.GetInput("PreventDownload"), false);

            JsonBodyBuilder request2 = new JsonBodyBuilder();
            request2.h("/json/lock/type", "lock", JsonValueWriters<JsonConstants>.String);
            if (!AttributeMatcher.IsNullOrEmpty(expiresAt)) {
                // ExpiresAt is parsed and then formatted with the pattern yyyy-MM-dd'T'HH:mm:ssZ.
                // Without it, no expires_at is sent.
                string expiresAt2 = DateTimeValue2.G(expiresAt).jjN().jSI(("yyyy-MM-dd\'T\'HH:mm:ssZ"));
                request2.h("/json/lock/expires_at", expiresAt2, JsonValueWriters<JsonConstants>.String);
            }
            // PreventDownload defaults to false and is written as lower-case true or false with
            // the Boolean writer.
            request2.h("/json/lock/is_download_prevented", AttributeMatcher.Dy(preventDownload).ToLower(), JsonValueWriters<JsonConstants>.Boolean);

            LockFileAction.SendLockRequest(request2.ToString(), request, fileId);
        }

        /// <summary>
        /// Takes a ready JSON body, so any lock payload can go through it. The outputs are cleared
        /// and Success is set only after q returns without throwing, and o runs in finally either
        /// way.
        /// </summary>
        public static void SendLockRequest(string reqJson, ConnectionContext request, string fileId) {
            string thisFileUrl = "https://api.box.com/2.0/files/" + fileId;

            HttpRequest client = new HttpRequest(request.GetInput(), DataTypeConverter.GetLogger(request));
            client.f("application/json");
            client.s(("Bearer " + request.GetInput("accesstoken")));
            string asUserId = request.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }
            client.SetUrl(thisFileUrl);

            HttpCall connection = new HttpCall(client);
            try {
                connection.n(reqJson);

                connection.q();
            } finally {
                connection.o();
            }
            request.GetOutput().Remove("*");
            request.GetOutput().cB("Success", "true");

            // Indicate we're done
            request.PushRecord();
        }
        
        public string GetLookupKey() {
            return null;
        }
    }
}
