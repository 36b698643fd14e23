/*
 * Retrieves the owners of a site, or those tied to one user name, and tags each returned row as a
 * user or group owner. Execute sets up a ListServiceClient with this object as its receiver. It
 * calls gK with the username when one is given, and r otherwise. jjP then updates each current
 * row.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class SiteOwnerReader : ICommand, ResultReceiver {
      
      private ListServiceClient _http;
      
      public void Execute(ConnectionContext listCommand) {
         this._http = new ListServiceClient(this);
         ActionHelper.D(listCommand, this._http);
         if ((AttributeMatcher.f() == true)) {
            AttributeMatcher.yD(listCommand, null);
            ((SharePointOnlineConnection)this._http).GetOptionValue("UsePlatformHTTPClient=true");
         }
         try {
            this._http.TV(this);
            if ((AttributeMatcher.DT(listCommand.zH("username")) 
                        == false)) {
               this._http.gK(listCommand.zH("username"));
            }
            else {
               this._http.r();
            }
         }
         catch (SoapException rex) {
            ActionHelper.D(listCommand, this._http, rex);
            ActionHelper.T(listCommand, rex);
         }
         catch (ParseException ex) {
            ActionHelper.D(listCommand, this._http, ex);
            throw;
         }
         ActionHelper.y(listCommand, this._http);
      }
      
      public string GetDescription() {
         return "";
      }
      
      public void jjP(ConnectionContext listCommand) {
         JsonNodeBuilder row = listCommand.Ru();
         // A row for which AttributeMatcher.gS is true on ownerisuser gets "user"; any other row
         // gets "group".
         row.cB("ownertype", (AttributeMatcher.gS(row.jlu("ownerisuser"), false) 
                        ? "user" : "group"));
         listCommand.RF();
      }
   }
}
