/*
 * Fetches the version history of one list item through the web API and writes one tabular row for
 * each version entry received. Execute checks the list name and item id, builds a column map from
 * the internalname inputs, and issues a GET on the item's Versions collection. ParseResponse is
 * the IRequestOperation callback given to the response handler, and it fills a row from each
 * entry's names and values. SetValue, SetComplexValue and AppendValue place plain and structured
 * values into the mapped columns. Any error held by the handler is thrown after the request.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class ListItemUpdater : ICommand, IRequestOperation {
      
      private ConnectionContext _command;
      
      private PropertyDictionary _oDataValueTableIndexMap;
      
      public void Execute(ConnectionContext command) {
         this._command = command;
         ODataResponseParser handler = new ODataResponseParser(this, false);
         SharePointClientBase commonSharePoint = new SharePointClientBase(command, handler);
         commonSharePoint.Initialize();
         string listName = command.GetInput("originaltablename");
         if (AttributeMatcher.IsNullOrEmpty(listName)) {
            throw SharePointErrorMessages.CreateException("SharePointException", "A list name must be specified.");
         }
         string itemId = command.GetInput("itemid");
         if (AttributeMatcher.IsNullOrEmpty(itemId)) {
            throw SharePointErrorMessages.CreateException("SharePointException", "A item id must be specified.");
         }
         // Column positions follow the order of the internalname inputs, and a repeated name maps
         // its later position to the name plus "_id". For inputs Title, Author, Author the map is
         // Title to 0, Author to 1 and Author_id to 2, which is where lookup ids are written
         // later.
         this._oDataValueTableIndexMap = new PropertyDictionary();
         int numCols;
         {
            numCols = this._command.GetCount("internalname");
            int index = 0;
            for (; (index <= (numCols - 1)); index = (index + 1)) {
               // Names pass through AttributeMatcher.DA here and in FindColumnIndex, so map keys
               // and response keys are compared in the same form.
               string columnName = AttributeMatcher.DA(this._command.cd("internalname", index));
               if (this._oDataValueTableIndexMap.ContainsKey(columnName)) {
                  this._oDataValueTableIndexMap.J((columnName + "_id"), index);
               }
               else {
                  this._oDataValueTableIndexMap.J(columnName, index);
               }
            }
         }
         // The list name and item id go through EncodeUrlParts before being placed into the
         // getbytitle and Items segments.
         string commandString = AttributeMatcher.DX((commonSharePoint.GetWebApiUrl() 
                              + "/lists/getbytitle(\'{0}\')/Items({1})/Versions"), commonSharePoint.EncodeUrlParts(new string[] {
                              listName, 
                              itemId}));
         commonSharePoint.ExecuteRequest(command, commandString, "GET", null);
         // Errors raised while parsing are kept by the handler and thrown only here, after
         // ExecuteRequest returns.
         if ((handler.GetError() != null)) {
            throw handler.GetError();
         }
      }
      
      public string GetDescription() {
         return null;
      }
      
      public void ParseResponse(ResultEntry feed) {
         // Each entry sets the output to tabular with the mapped columns before its row is filled,
         // and the new row is given the map's D() before any value is placed.
         this._command.GetOutput().SetTabular(true);
         this._command.GetOutput().SetColumns(this._oDataValueTableIndexMap);
         ObjectList row = new ObjectList();
         row.D(this._oDataValueTableIndexMap.D());
         for (int i = 0; (i < feed.Names.o()); i = (i + 1)) {
            // Response names are decoded with DecodeXmlName before lookup, so encoded names can
            // match the internal names in the map.
            string key = FieldTypeHelper.DecodeXmlName((string)(feed.Names.T(i)));
            object value = feed.Values.T(i);
            this.SetValue(row, key, value);
         }
         this._command.GetOutput().SetRow(row);
         this._command.PushRecord();
      }
      
      private void SetValue(ObjectList row, string key, object val) {
         // A key with no mapped column is dropped. Strings go straight into their column,
         // structured entries go through SetComplexValue, and any other value type is ignored.
         int index = this.FindColumnIndex(key);
         if ((index != -1)) {
            if ((val is string)) {
               row.f(index, ((string)(val)));
               return;
            }
            if ((val is ResultEntry)) {
               ResultEntry itemData = ((ResultEntry)(val));
               // For a collection, every ResultEntry element is appended to the same column, using
               // the element type taken from the collection's type name.
               if (itemData.IsCollection) {
                  string type = this.ExtractTypeName(itemData.EntryType);
                  for (int j = 0; (j < itemData.Values.o()); j = (j + 1)) {
                     if ((itemData.Values.T(j) is ResultEntry)) {
                        this.SetComplexValue(row, index, key, type, ((ResultEntry)(itemData.Values.T(j))));
                     }
                  }
               }
               else {
                  this.SetComplexValue(row, index, key, itemData.EntryType, itemData);
               }
            }
         }
      }
      
      private string FindPropertyValue(string key, ObjectList properties, ObjectList values) {
         // Names and values are paired by position, so the search runs only when both lists exist
         // and have the same length; otherwise, or when no string value matches the key ignoring
         // case, null is returned.
         if ((((properties != null) 
                     && ((values != null) 
                     && (properties.o() == values.o()))))) {
            for (int i = 0; (i < properties.o()); i = (i + 1)) {
               if (AttributeMatcher.EqualsIgnoreCase(key, ((string)(properties.T(i))))) {
                  object val = values.T(i);
                  if ((val is string)) {
                     return ((string)(val));
                  }
               }
            }
         }
         return null;
      }
      
      private string ExtractTypeName(string t) {
         // Returns the text between the first "(" and the first ")":
         // "Collection(SP.FieldUserValue)" gives "SP.FieldUserValue", and a name without such a
         // pair is returned unchanged.
         int i1 = t.IndexOf("(");
         int i2 = t.IndexOf(")");
         if (((((i1 >= 0) 
                     && ((i2 >= 0) 
                     && (i1 < i2)))) 
                     == true)) {
            return StringHelper.Substring(t, (i1 + 1), i2);
         }
         return t;
      }
      
      private int FindColumnIndex(string key) {
         int index = -1;
         string name = key;
         // A leading OData_ is removed first, so "OData__ModerationStatus" is looked up as
         // "_ModerationStatus"; a result of -1 means there is no such column.
         if (name.StartsWith("OData_")) {
            name = StringHelper.Substring(name, "OData_".Length, name.Length);
         }
         name = AttributeMatcher.DA(name);
         if (this._oDataValueTableIndexMap.ContainsKey(name)) {
            index = ((int)(this._oDataValueTableIndexMap.Get(name)));
         }
         return index;
      }
      
      private void AppendValue(ObjectList row, int index, string val) {
         string prevValue = ((string)(row.T(index)));
         // Several values in one column are joined with semicolons: "A" then "B" gives "A;B".
         if ((prevValue == null)) {
            row.f(index, val);
         }
         else {
            row.f(index, (prevValue + (";" + val)));
         }
      }
      
      private void SetComplexValue(ObjectList row, int index, string name, string type, ResultEntry value) {
         // Content type ids use StringValue. Taxonomy values use Label, and user and lookup values
         // use LookupValue. Taxonomy values also write WssId, and user and lookup values also
         // write LookupId, into the name_id column when that column exists. Other types add
         // nothing.
         if (AttributeMatcher.EqualsIgnoreCase("SP.ContentTypeId", type)) {
            this.AppendValue(row, index, this.FindPropertyValue("StringValue", value.Names, value.Values));
            return;
         }
         if (AttributeMatcher.EqualsIgnoreCase("SP.Taxonomy.TaxonomyFieldValue", type)) {
            this.AppendValue(row, index, this.FindPropertyValue("Label", value.Names, value.Values));
            int id = this.FindColumnIndex((name + "_id"));
            if ((id != -1)) {
               this.AppendValue(row, id, this.FindPropertyValue("WssId", value.Names, value.Values));
            }
         }
         else if ((AttributeMatcher.EqualsIgnoreCase("SP.FieldUserValue", type) 
                     || AttributeMatcher.EqualsIgnoreCase("SP.FieldLookupValue", type))) {
            this.AppendValue(row, index, this.FindPropertyValue("LookupValue", value.Names, value.Values));
            int id = this.FindColumnIndex((name + "_id"));
            if ((id != -1)) {
               this.AppendValue(row, id, this.FindPropertyValue("LookupId", value.Names, value.Values));
            }
         }
      }
   }
}
