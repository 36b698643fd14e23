/*
 * Reads the member of one role assignment through the web API and outputs its id, login name,
 * title, description and entry type. Execute either uses a ready-made request from memberdeferred
 * or builds the getbyprincipalid URL for a list or a list item, then runs the GET. ParseResponse
 * is the callback given to the response handler, and it fills and pushes one record for each
 * entry.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class RoleAssignmentMember : ICommand, IRequestOperation {
      
      private ConnectionContext _command;
      
      public void Execute(ConnectionContext command) {
         this._command = command;
         ODataResponseParser handler = new ODataResponseParser(this, true);
         SharePointClientBase commonSharePoint = new SharePointClientBase(command, handler);
         commonSharePoint.Initialize();
         string commandString = command.GetInput("memberdeferred");
         // A memberdeferred value is used as the request exactly as given, which skips the list
         // and principal checks.
         if (AttributeMatcher.IsNullOrEmpty(commandString)) {
            string listName = command.GetInput("listname");
            string itemId = command.GetInput("itemid");
            string principalId = command.GetInput("principalId");
            if (AttributeMatcher.IsNullOrEmpty(listName)) {
               throw SharePointErrorMessages.CreateException("SharePointException", "An list name must be specified.");
            }
            if (AttributeMatcher.IsNullOrEmpty(principalId)) {
               throw SharePointErrorMessages.CreateException("SharePointException", "An RoleAssignment principal id must be specified.");
            }
            // Without an item id the list-level role assignment is queried; with one, the item's
            // assignment is queried, with the id quoted inside items('...').
            if (AttributeMatcher.IsNullOrEmpty(itemId)) {
               commandString = AttributeMatcher.DX((commonSharePoint.GetWebApiUrl() 
                              + "/lists/getbytitle(\'{0}\')/roleassignments/getbyprincipalid({1})/member"), commonSharePoint.EncodeUrlParts(new string[] {
                              listName, 
                              principalId}));
            }
            else {
               commandString = AttributeMatcher.DX((commonSharePoint.GetWebApiUrl() 
                              + "/lists/getbytitle(\'{0}\')/items(\'{1}\')/roleassignments/getbyprincipalid({2})/member"), commonSharePoint.EncodeUrlParts(new string[] {
                              listName, 
                              itemId, 
                              principalId}));
            }
         }
         commonSharePoint.ExecuteRequest(command, commandString, "GET", null);
         // Errors collected by the handler are thrown only after the request returns.
         if ((handler.GetError() != null)) {
            throw handler.GetError();
         }
      }
      
      public string GetDescription() {
         return "";
      }
      
      public void ParseResponse(ResultEntry feed) {
         for (int i = 0; (i < feed.Names.o()); i = (i + 1)) {
            string key = ((string)(feed.Names.T(i)));
            object val = feed.Values.T(i);
            // Keys are matched ignoring case, and a value that is not a string makes the cast
            // throw an InvalidCastException; all other keys are ignored.
            if (AttributeMatcher.EqualsIgnoreCase("id", key)) {
               this._command.SetOutput("id", ((string)(val)));
            }
            else if (AttributeMatcher.EqualsIgnoreCase("loginname", key)) {
               this._command.SetOutput("loginname", ((string)(val)));
            }
            else if (AttributeMatcher.EqualsIgnoreCase("title", key)) {
               this._command.SetOutput("title", ((string)(val)));
            }
            else if (AttributeMatcher.EqualsIgnoreCase("description", key)) {
               this._command.SetOutput("description", ((string)(val)));
            }
         }
         this._command.SetOutput("type", feed.EntryType);
         this._command.PushRecord();
      }
   }
}
