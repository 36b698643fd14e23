namespace SharePointConnector {
   
   
   using EvdeFen.Sql;
   
   
   
   internal class OAuthUrlBuilder : ICommand {
      
      public string GetTitle() {
         return "";
      }
      
      public void Execute(ConnectionContext command) {
         CodeChallengeSource http = OAuthAuthorizer.CreateAuthorizationContext(command);
         if ((AttributeMatcher.DT(command.zH("scope")) 
                     == false)) {
            http.ua().J("scope", command.zH("scope"));
         }
         if ((AttributeMatcher.DT(command.zH("grant_type")) 
                     == false)) {
            http.ua().J("response_type", command.zH("grant_type"));
         }
         string url = OAuthFlowHelper.T(http, command, true);
         command.cO("url", url);
         command.RF();
      }
   }
}
