/*
 * Reads the fields of a single list item and writes each returned attribute as an output value.
 * Execute checks the list and item id and binds the client to the list. It then chooses the
 * fields, builds a query that matches the item's ID, and optionally narrows it to a subfolder.
 * Finally it walks the client's results, renaming ows_ attributes and adding an isfolder flag next
 * to the content type. The context field keeps the command so that the final cA call is made on
 * it.
 */
namespace SharePointConnector {
   
   
   using EvdeFen.Sql;
   
   
   
   internal class ListItemFieldsReader : ICommand, IRecordInserter {
      
      private string _AccessToken = "";
      
      private string _dateModified = "";
      
      private string _dateCreated = "";
      
      private string _createdById = "";
      
      private string _modifiedById = "";
      
      private string _driveItemId = "";
      
      protected internal ConnectionContext context;
      
      private BatchServiceClient _http;
      
      public void Execute(ConnectionContext command) {
         this.context = command;
         this._http = new BatchServiceClient(this);
         ActionHelper.D(command, this._http);
         if ((AttributeMatcher.f() == true)) {
            AttributeMatcher.yD(command, null);
            this._http.e("UsePlatformHTTPClient=true");
         }
         // Both list and itemid are passed to ActionHelper.h before either is read.
         ActionHelper.h("list", command);
         ActionHelper.h("itemid", command);
         string list = command.zH("list");
         try {
            this._http.h(list);
         }
         catch (SoapException rex) {
            ActionHelper.D(command, this._http, rex);
            ActionHelper.T(command, rex);
         }
         catch (ParseException ex) {
            ActionHelper.D(command, this._http, ex);
            throw;
         }
         string tmpColmuns = AttributeMatcher.gB(command.zH("fields"), "");
         // An asterisk sends an empty IncludedFields value; any other value has the fixed column
         // list appended after it, so those columns are requested along with the caller's.
         if (tmpColmuns.Equals("*")) {
            this._http.e("IncludedFields=");
         }
         else {
            this._http.e(("IncludedFields=" 
                            + (tmpColmuns + ",Author,Modified,EncodedAbsUrl,FileSizeDisplay,_CheckinComment,CheckedOutTitle,CheckoutUser,ContentType,_CheckinComment,_ModerationComments,_ModerationStatus,_SourceUrl,Author,BaseName,CheckedOutTitle,CheckedOutUserId,CheckoutUser,ContentType,ContentTypeId,Created,Created_x0020_By,Created_x0020_Date,DocIcon,Edit,Editor,EncodedAbsUrl,File_x0020_Size,File_x0020_Type,FileDirRef,FileLeafRef,FileRef,FileSizeDisplay,FSObjType,GUID,HTML_x0020_File_x0020_Type,ID,IsCheckedoutToLocal,Last_x0020_Modified,LinkCheckedOutTitle,LinkFilename,Modified,Modified_x0020_By,ServerUrl,TemplateUrl,Title,UniqueId,VirusStatus,xd_ProgID,xd_Signature")));
         }
         // The item id is escaped with SecurityElement.Escape before it goes into the query, so
         // characters such as < or & cannot break the XML; an id of 5 gives a Where clause
         // matching ID equal to the counter value 5.
         this._http.q(("<Query><Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">"
                        + (System.Security.SecurityElement.Escape(command.zH("itemid")) + "</Value></Eq></Where></Query>")));
         // The subfolder option is set only when a subfolder input is given.
         if ((AttributeMatcher.DT(command.zH("subfolder")) 
                     == false)) {
            this._http.e(("Subfolder=" 
                        + ActionHelper.f("subfolder", command, "*")));
         }
         try {
            this._http.h();
            // ActionHelper.y runs after the request and before the results are read.
            ActionHelper.y(command, this._http);
            if ((this._http.f() > 0)) {
               // For each i below f() and each j below C(i), o(i, j) is called before L(i) and
               // a(i) are read, so every (i, j) pair writes one name and one value.
               for (int i = 0; (i < this._http.f()); i++) {
                  for (int j = 0; (j < this._http.C(i)); j++) {
                     this._http.o(i, j);
                     string attName = this._http.L(i);
                     // Attribute names that begin with ows_ are passed to StringHelper.f with 4,
                     // the length of that prefix.
                     if (attName.StartsWith("ows_")) {
                        attName = StringHelper.f(attName, 4);
                     }
                     command.cO(attName, this._http.a(i));
                     // For the content type attribute, isfolder is written as the text of a bool:
                     // "True" only when the value equals folder ignoring case, otherwise "False".
                     if (attName.ToLower().Equals("contenttype")) {
                        command.cO("isfolder", (this._http.a(i).ToLower().Equals("folder")).ToString() ?? "");
                     }
                  }
               }
               // cA is called once after all attributes, and only when f() reported at least one
               // result.
               this.context.cA(this._dateModified, null);
            }
         }
         catch (SoapException rex) {
            ActionHelper.D(command, this._http, rex);
            ActionHelper.T(command, rex);
         }
         catch (ParseException ex) {
            ActionHelper.D(command, this._http, ex);
            throw;
         }
      }
      
      public string GetTitle() {
         return "";
      }
      
      public void InsertRecord(string line) {
      }
      
      public void InsertIndex(int index, string line) {
      }
      
      public void InsertField(int attempt, string line, string host, string port) {
      }
   }
}
