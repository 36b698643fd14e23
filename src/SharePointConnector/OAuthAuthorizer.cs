/*
 * Runs the OAuth authorization flow against a SharePoint site and outputs the access token,
 * refresh token and expiry. CreateAuthorizationContext fills a CodeChallengeSource with the site's
 * authorize page, callback and token URLs, and OAuthUrlBuilder reuses it. Execute adds a
 * realm-specific token URL plus client_id and resource parameters, runs OAuthFlowHelper.T, and
 * StoreAccessToken writes the results. The host comes from ExtractHostName. The realm comes from
 * RetrieveRealm, which reads the Bearer realm from the WWW-Authenticate header of a request to the
 * site.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class OAuthAuthorizer : ICommand {
      
      protected internal static string sharePointResourceId = "00000003-0000-0ff1-ce00-000000000000";
      
      protected internal static string authorizeUrlFormat = "https://accounts.accesscontrol.windows.net/{0}/tokens/OAuth/2";
      
      public static CodeChallengeSource CreateAuthorizationContext(ConnectionContext command) {
         CodeChallengeSource http = CodeChallengeSource.OZ(command);
         http.L("2.0");
         // The authorize path is appended directly to the site URL, so a site URL ending in "/"
         // produces a double slash.
         http.v((command.GetInput("siteurl") 
                        + "/_layouts/oauthauthorize.aspx"));
         http.m(command.GetInput("CallbackUrl"));
         http.Jn("SharePoint Authorization Successful!");
         http.Jc("SharePoint Authorization Failed!");
         http.J(command.GetInput("access_token_url"));
         return http;
      }
      
      public static void StoreAccessToken(ConnectionContext command, CodeChallengeSource http) {
         command.SetOutput("OAuthAccessToken", http.v());
         // The refresh token and expiry are read as strings from the parameters held by http.ua().
         command.SetOutput("OAuthRefreshToken", ((string)http.ua().Get("refresh_token")));
         command.SetOutput("ExpiresIn", ((string)http.ua().Get("expires_in")));
         command.PushRecord();
      }
      
      public string GetTitle() {
         return "";
      }
      
      public void Execute(ConnectionContext command) {
         CodeChallengeSource http = OAuthAuthorizer.CreateAuthorizationContext(command);
         string tenantId = OAuthAuthorizer.ExtractHostName(command.GetInput("siteURL"));
         // The realm is fetched before the host and realm checks, so the request to the site is
         // made even when no host can be extracted.
         string clientRealm = OAuthAuthorizer.RetrieveRealm(command, command.GetInput("siteURL"));
         if (AttributeMatcher.IsNullOrEmpty(tenantId)) {
            throw new ParseException("SharePoint Exception", "Retrieving SharePoint host name failed.");
         }
         if (AttributeMatcher.IsNullOrEmpty(clientRealm)) {
            throw new ParseException("SharePoint Exception", "Retrieving SharePoint realm failed.");
         }
         // The realm fills the {0} slot of authorizeUrlFormat.
         http.p(AttributeMatcher.DX(OAuthAuthorizer.authorizeUrlFormat, new string[] {
                        clientRealm}));
         PropertyDictionary additionalParams = new PropertyDictionary();
         // client_id is sent as the given id, "@" and the realm, so id "abc" with realm "r1" gives
         // "abc@r1". The resource is the resource id, "/", the host, "@" and the realm.
         additionalParams.J("client_id", (command.GetInput("client_id") + ("@" 
                              + clientRealm)));
         additionalParams.J("resource", (OAuthAuthorizer.sharePointResourceId + ("/" 
                              + (tenantId + ("@" 
                              + clientRealm)))));
         http.dr(additionalParams);
         OAuthFlowHelper.T(http, command, true, 1);
         OAuthAuthorizer.StoreAccessToken(command, http);
      }
      
      protected internal static string ExtractHostName(string resourceUri) {
         int i = resourceUri.IndexOf("//");
         if ((i != -1)) {
            int p = resourceUri.IndexOf(':', (i + 2));
            int s = resourceUri.IndexOf('/', (i + 2));
            if ((p == -1)) {
               if ((s != -1)) {
                  return StringHelper.Substring(resourceUri, (i + 2), s);
               }
               return StringHelper.Substring(resourceUri, (i + 2));
            }
            if (((s == -1) 
                        || (p < s))) {
               return StringHelper.Substring(resourceUri, (i + 2), p);
            }
            return StringHelper.Substring(resourceUri, (i + 2), s);
         }
         return null;
      }
      
      protected internal static string RetrieveRealm(ConnectionContext command, string siteUrl) {
         JsonNodeBuilder commonInfo = command.CreateInput();
         AttributeMatcher.CopyAttributes(command.GetInput(), commonInfo, false);
         HttpRequest http = new HttpRequest(commonInfo, DataTypeConverter.GetLogger(command));
         HttpCall headReq = new HttpCall(http);
         try {
            // Any exception from the request is discarded, and the headers collected are read
            // anyway.
            http.s("Bearer");
            http.SetUrl(siteUrl);
            headReq.L();
         }
         catch (System.Exception ) {
         }
         PropertyDictionary headers = headReq.GetHeaders();
         IDataValueProvider headersKeys = headers.GetKeys();
         string wwwAuthenticate = null;
         string realm = null;
         while (headersKeys.HasValue()) {
            string key = ((string)(headersKeys.GetValue()));
            // The header name is matched ignoring case, and a later match replaces an earlier one.
            if (AttributeMatcher.EqualsIgnoreCase("www-authenticate", key)) {
               wwwAuthenticate = ((string)(headers.Get(key)));
            }
         }
         if ((AttributeMatcher.IsNullOrEmpty(wwwAuthenticate) == false)) {
            string[] parts = StringHelper.Split(wwwAuthenticate, ",");
            if (((parts != null) 
                        && (0 < parts.Length))) {
               for (int i = 0; (i < parts.Length); i++) {
                  string part = parts[i];
                  // Only a comma-separated part that starts exactly with "Bearer realm=" counts.
                  // The 13 characters of that prefix are dropped and the surrounding quotes
                  // removed, so Bearer realm="r1" gives r1. With no such part, null is returned.
                  if (part.StartsWith("Bearer realm=")) {
                     realm = StringHelper.Substring(part, 13);
                     if (realm.StartsWith("\"")) {
                        realm = StringHelper.Substring(realm, 1, (realm.Length - 1));
                     }
                  }
               }
            }
         }
         return realm;
      }
   }
}
