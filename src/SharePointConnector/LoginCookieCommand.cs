/*
 * Signs in to a SharePoint site and outputs the resulting security cookie and its expiry as one
 * record. Execute checks the inputs, chooses the on-premise federated path or the online path from
 * the edition, and passes the two strings that path returns to WriteCookie. GetOnlineCookies sets
 * up a BatchServiceClient with the online authentication options and reads the cookies and expiry
 * from it. GetPremiseCookies takes the relying party from SSOProperties and hands off to
 * FederatedAuthenticator.
 */
namespace SharePointConnector {
   using System;
   
   using EvdeFen.Sql;
   
   
   
   internal class LoginCookieCommand : ICommand, IRecordInserter {
      
      /// <summary>
      /// Text looked for in a ParseException to tell an SSL handshake failure apart from other
      /// parse errors.
      /// </summary>
      private static readonly string _SSLHandshakeExceptionMessage = "Cannot conclude ssl handshake.";
      
      private ConnectionContext _command;
      
      private ILogger _logger;
      
      public string GetTitle() {
         return "";
      }
      
      public void Execute(ConnectionContext command) {
         this._command = command;
         // The logger comes from the connection object, which must be a ConnectionContext2 or the
         // cast throws.
         this._logger = ((ConnectionContext2)this._command.GetObject("connection")).GetLogger();
         string user = command.GetInput("user");
         string password = command.GetInput("password");
         string siteURL = command.GetInput("siteurl");
         // Spaces are removed before matching, so "SharePoint On Premise" becomes
         // "SharePointOnPremise" and, compared ignoring case, selects the on-premise path; any
         // other edition uses the online path.
         string siteEdition = AttributeMatcher.Replace(command.GetInput("edition"), " ", "");
         bool useSSO = AttributeMatcher.ToBoolean(command.GetInput("usesso"), false);
         // Without SSO, the user, password and site URL are all required; with SSO, only the site
         // URL is.
         if ((useSSO == false)) {
            if (((AttributeMatcher.IsNullOrEmpty(user) 
                        || (AttributeMatcher.IsNullOrEmpty(password) 
                        || AttributeMatcher.IsNullOrEmpty(siteURL))))) {
               throw SharePointErrorMessages.CreateException("SharePoint Exception", "The user, password, or site URL cannot be empty.");
            }
         }
         if (((useSSO == true) 
                     && AttributeMatcher.IsNullOrEmpty(siteURL))) {
            throw SharePointErrorMessages.CreateException("SharePoint Exception", "The site URL cannot be empty.");
         }
         string[] authInfo = null;
         try {
            if (AttributeMatcher.EqualsIgnoreCase("SharePointOnPremise", siteEdition)) {
               authInfo = this.GetPremiseCookies(command, user, password, siteURL);
            }
            else {
               authInfo = this.GetOnlineCookies(command, user, password, siteURL, useSSO);
            }
         }
         catch (ParseException ex) {
            // A handshake failure is rethrown as an HttpStatusException that wraps the original;
            // every other ParseException is rethrown unchanged.
            if (ex.J().Contains(LoginCookieCommand._SSLHandshakeExceptionMessage)) {
               throw new HttpStatusException(ex);
            }
            throw;
         }
         // The first element is taken as the cookie and the second as its expiry.
         this.WriteCookie(command, authInfo[0], authInfo[1]);
      }
      
      private string[] GetOnlineCookies(ConnectionContext command, string user, string password, string siteURL, bool useSSO) {
         BatchServiceClient client = new BatchServiceClient(this);
         ActionHelper.D(command, client);
         client.y(user);
         client.T(siteURL);
         // Online authentication is switched on, and an STS address is passed only when stsURL is
         // given.
         client.e("SPOnlineAuth=true");
         client.f(password);
         string stsURL = command.GetInput("stsURL");
         if ((!AttributeMatcher.IsNullOrEmpty(stsURL) 
                     == true)) {
            client.e("SPOnlineSTS=" 
                        + stsURL);
         }
         // With SSO, redirects are followed and the ADFS scheme is chosen from a lowercased value:
         // negotiate or kerberos selects 5, and any other value, or none, selects 4.
         if ((useSSO == true)) {
            client.e("SPOnlineSSO=true");
            client.e("FollowRedirects=1");
            string auth = (!AttributeMatcher.IsNullOrEmpty(command.GetInput("")) 
                        ? command.GetInput("").ToLower() : "none");
            if ((((auth.Equals("negotiate") == true) 
                        || (auth.Equals("kerberos") == true)))) {
               client.e("SPOnlineADFSAuthScheme=5");
            }
            else {
               client.e("SPOnlineADFSAuthScheme=4");
            }
         }
         if ((AttributeMatcher.ToBoolean(command.GetInput("usesystemsspi"), false) == true)) {
            client.e("UseSystemSSPI=True");
         }
         try {
            // The client's recorded exchange is logged only when a logfile input is set. Any
            // exception while logging is discarded, so the login still returns the cookies.
            if ((AttributeMatcher.IsNullOrEmpty(command.GetInput("logfile")) 
                        == false)) {
               string log = client.e("RecordToString");
               if ((AttributeMatcher.IsNullOrEmpty(log) == false)) {
                  string id = command.GetInput("ConnectionId");
                  this._logger.Log(2, LogModules.N.L(id), (AttributeMatcher.fD(log) 
                              + "\r\n"));
               }
            }
         }
         catch (Exception ) {
         }
         return new string[] {
                client.e("SPOnlineSecurityCookies"), 
                client.e("SPOnlineSecurityExpires")};
      }
      
      private string[] GetPremiseCookies(ConnectionContext command, string user, string password, string siteURL) {
         string encodedSSOProperties = command.GetInput("SSOProperties");
         string relyingParty = null;
         try {
            ConnectionStringParser decoder = new ConnectionStringParser(encodedSSOProperties);
            ConnectionStringPair propertyKey;
            // The first pair whose key is URNAddress or RelyingParty, ignoring case, supplies the
            // relying party; any parsing failure is rethrown as a ParseException that carries the
            // message.
            for (propertyKey = decoder.y(); (propertyKey != null); 
                        propertyKey = decoder.y()) {
               if ((AttributeMatcher.EqualsIgnoreCase("URNAddress", propertyKey.K) 
                           || AttributeMatcher.EqualsIgnoreCase("RelyingParty", propertyKey.K))) {
                  relyingParty = propertyKey.c;
                  break;
               }
            }
         }
         catch (Exception ex) {
            throw new ParseException("SharePoint Exception", AttributeMatcher.GetMessage(ex), ex);
         }
         // The federated call gets a copy of all inputs, with authscheme forced to NONE.
         JsonNodeBuilder commonInfo = command.CreateInput();
         commonInfo.CopyFrom(command.GetInput());
         commonInfo.cB("authscheme", "NONE");
         string loginUrl = command.GetInput("SSOLoginUrl");
         // SSOLoginUrl is checked before the relying party, so when both are missing the login URL
         // error is raised.
         if (AttributeMatcher.IsNullOrEmpty(loginUrl)) {
            throw new ParseException("SharePoint Exception", "The SSOLoginUrl must be specified to use SharePoint premise ADFS Authentication.");
         }
         if (AttributeMatcher.IsNullOrEmpty(relyingParty)) {
            throw new ParseException("SharePoint Exception", "The RelyingParty must be specified to use SharePoint premise ADFS Authentication.");
         }
         return FederatedAuthenticator.FetchSecurityTokens(user, password, siteURL, commonInfo, loginUrl, 
                  relyingParty, DataTypeConverter.GetLogger(command));
      }
      
      private void WriteCookie(ConnectionContext command, string cookie, string expires) {
         command.SetOutput("cookie", cookie);
         // An empty expiry is written as an empty string. Otherwise the parsed value from ja() is
         // divided by 60 with integer division, so 7200 gives "120" and 7259 also gives "120".
         if (AttributeMatcher.IsNullOrEmpty(expires)) {
            command.SetOutput("expires", "");
         }
         else {
            long end = DateTimeValue2.G(expires).ja();
            command.SetOutput("expires", (""+(end / 60L)));
         }
         // Exactly one record is pushed for each login.
         command.PushRecord();
      }
      
      public void InsertRecord(string line) {
      }
      
      public void InsertIndex(int index, string line) {
      }
      
      public void InsertField(int attempt, string line, string host, string port) {
      }
   }
}
