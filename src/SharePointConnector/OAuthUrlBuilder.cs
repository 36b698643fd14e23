/*
 * Builds the OAuth authorization URL for a SharePoint site without running the token exchange, and
 * outputs it as one record. The shared context from OAuthAuthorizer gets optional scope and
 * response_type parameters, with response_type taken from the grant_type input.
 */
namespace SharePointConnector {
   
   
   using EvdeFen.Sql;
   
   
   
   internal class OAuthUrlBuilder : ICommand {
      
      public string GetTitle() {
         return "";
      }
      
      public void Execute(ConnectionContext command) {
         CodeChallengeSource http = OAuthAuthorizer.CreateAuthorizationContext(command);
         if ((AttributeMatcher.IsNullOrEmpty(command.GetInput("scope")) 
                     == false)) {
            http.ua().J("scope", command.GetInput("scope"));
         }
         if ((AttributeMatcher.IsNullOrEmpty(command.GetInput("grant_type")) 
                     == false)) {
            http.ua().J("response_type", command.GetInput("grant_type"));
         }
         string url = OAuthFlowHelper.T(http, command, true);
         command.SetOutput("url", url);
         command.PushRecord();
      }
   }
}
