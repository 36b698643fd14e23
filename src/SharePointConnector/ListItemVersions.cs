/*
 * Requests the versions of one list item's field and writes each returned version entry as an
 * output row. Execute sets up the client and passes the list id, item id and version field name to
 * _http.D. It then walks _http.krp, copying the version field into _uiversionstring and pushing
 * one row per entry.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class ListItemVersions : ICommand, IRecordInserter {
      
      private ItemList<string> _versionLabelMap = new ItemList<string>();
      
      private BatchServiceClient _http;
      
      private ConnectionContext _command;
      
      private string _versionFieldName;
      
      public void Execute(ConnectionContext command) {
         this._command = command;
         this._http = new BatchServiceClient(this);
         ActionHelper.D(command, this._http);
         if ((AttributeMatcher.f() == true)) {
            AttributeMatcher.yD(command, null);
            this._http.e("UsePlatformHTTPClient=true");
         }
         string versionFieldName = command.zH("versionfieldname");
         string listId = command.zH("listid");
         string itemId = command.zH("itemid");
         // When command.zV for fieldName is zero or less, no request is made and no rows are
         // written.
         if ((command.zV("fieldName") <= 0)) {
            return;
         }
         try {
            this._versionLabelMap.Clear();
            this._versionFieldName = versionFieldName;
            this._http.D(listId, itemId, versionFieldName);
         }
         catch (SoapException rex) {
            ActionHelper.D(command, this._http, rex);
            ActionHelper.T(command, rex);
         }
         catch (ParseException ex) {
            ActionHelper.D(command, this._http, ex);
            throw;
         }
         for (int i = 0; (i 
                     < this._http.krp.uI()); i++) {
            string uiVersionString = this._http.krp.Ic(i).jlu(versionFieldName);
            // _uiversionstring is set only when the version field has a value for that entry; the
            // row is written either way.
            if ((AttributeMatcher.DT(uiVersionString) == false)) {
               this._http.krp.Ic(i).cB("_uiversionstring", uiVersionString);
            }
            // Each entry is copied into the current output row through jld and then ended with RF,
            // so rows appear in krp order.
            this._command.Ru().jlO(true);
            this._command.Ru().jld(this._http.krp.Ic(i));
            this._command.RF();
         }
      }
      
      public string GetDescription() {
         return null;
      }
      
      public void InsertRecord(string line) {
      }
      
      public void InsertIndex(int index, string line) {
      }
      
      public void InsertField(int attempt, string line, string host, string port) {
      }
   }
}
