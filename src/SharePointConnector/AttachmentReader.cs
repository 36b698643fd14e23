/*
 * Looks up the attachments of one list item and writes one output row for each result handed back
 * to jjP. Execute checks the list and item inputs, sets up a BatchServiceClient with this object
 * as its receiver, and issues the request. The client then calls jjP, which copies the stored
 * list, display name and item id into the current row and derives the file name from the row's "."
 * value. The fields set in Execute are read by jjP, so Execute must run first.
 */
namespace SharePointConnector {
   
   
   using EvdeFen.Sql;
   
   
   
   internal class AttachmentReader : ICommand, ResultReceiver {
      
      private string _List;
      
      private string _ListDisplayName;
      
      private string _Id;
      
      private string _fileName;
      
      private string _fileURL;
      
      public void Execute(ConnectionContext command) {
         this._List = command.zH("list");
         this._ListDisplayName = AttributeMatcher.gB(command.zH("ListDisplayName"), this._List);
         // When AttributeMatcher.DT is true for the list input, the library input becomes the list
         // name; the display name was already derived from the original list value above.
         if (AttributeMatcher.DT(this._List)) {
            this._List = command.zH("library");
         }
         this._Id = command.zH("itemid");
         // Both the list (or library) and the item id are required; if either is missing, the call
         // stops with error 07007 before any client is built.
         if (((AttributeMatcher.DT(this._List) 
                     || AttributeMatcher.DT(this._Id)) == true)) {
            throw new SharePointException("07007", "SharePointException", ErrorMessages3.Format("Both a List and an ItemId must be specified to return Attachments.", new object[0]));
         }
         BatchServiceClient http = new BatchServiceClient(this);
         ActionHelper.D(command, http);
         if ((AttributeMatcher.f() == true)) {
            AttributeMatcher.yD(command, null);
            http.e("UsePlatformHTTPClient=true");
         }
         http.h(this._List);
         string httpCookies = http.e("HttpCookies");
         if ((AttributeMatcher.DT(httpCookies) == false)) {
            http.e(("HttpCookies=" 
                        + httpCookies));
         }
         // A SoapException goes to ActionHelper.T instead of being rethrown here, while a
         // ParseException is rethrown after ActionHelper.D records it with the client.
         try {
            http.TV(this);
            http.w(this._Id);
         }
         catch (SoapException rex) {
            ActionHelper.D(command, http, rex);
            ActionHelper.T(command, rex);
         }
         catch (ParseException ex) {
            ActionHelper.D(command, http, ex);
            throw;
         }
         ActionHelper.y(command, http);
      }
      
      /// <summary>
      /// GetPath returns whatever the virtual GetBasePath gives, so a subclass that overrides
      /// GetBasePath changes both.
      /// </summary>
      public string GetPath() {
         return this.GetBasePath();
      }
      
      protected internal virtual string GetBasePath() {
         return "";
      }
      
      protected internal virtual string GetBaseName() {
         return "";
      }
      
      public void jjP(ConnectionContext command) {
         JsonNodeBuilder row = command.Ru();
         row.cB("list", this._List);
         row.cB("ListDisplayName", this._ListDisplayName);
         row.cB("itemid", this._Id);
         this.buildFileURL(row.jlu("."));
         row.cB("url", this._fileURL);
         row.cB("name", this._fileName);
         command.RF();
      }
      
      private void buildFileURL(string URL) {
         this._fileURL = URL;
         if ((AttributeMatcher.DT(URL) == false)) {
            // The name is the last piece after splitting on "/": a URL ending in
            // "/Shared/report.txt" gives the name "report.txt".
            string[] _parts = AttributeMatcher.NZ(URL, "/");
            this._fileName = _parts[(_parts.Length - 1)];
         }
      }
   }
}
