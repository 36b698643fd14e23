/*
 * Runs a CREATE against a worksheet. After Initialize fills the shared properties, it rejects
 * connections that aggregate files and cloud sources, which are recognized by a temporary download
 * path in the config store. It then either passes the context inputs straight to CreateCommand or
 * builds a request from the parsed CREATE TABLE statement. Column names and their cell formats are
 * sent as two parallel comma-separated lists. When AutoReopenFile is on, which is the default, a
 * CloseCommand is run afterwards with the same properties.
 */
using EvdeFen.Sql;

namespace SharePointConnector
{
   internal class CreateSheetCommand : ExcelCommandBase, ICommand
   {
      public string GetCommandText()
      {
         return "";
      }

      public void Execute(ConnectionContext context) {
         // Initialize must come first: it sets Context, Properties, Parser and Connection, and
         // everything below reads them.
         Initialize(context);
         if (AttributeMatcher.ParseBool(Properties.GetAttribute("AggregateFiles"), false)) {
            throw ExcelMessages.CreateException("ExecuteOperationException", "The operations CREATE, DROP, INSERT, UPDATE, DELETE are not permitted when AggregateFiles is set to true.", System.Array.Empty<object>());
         }

         // DownloadFile stores TemporaryExcelFilePath only for URIs that are not portable, so any
         // non-empty value means the workbook is a downloaded cloud copy.
         if (!AttributeMatcher.IsNullOrEmpty((string)DataTypeConverter.GetValue(DataTypeConverter.GetConfigStore(Context), "TemporaryExcelFilePath"))) {
            throw ExcelMessages.CreateException("ExecuteOperationException", "The [{0}] operation is not supported for cloud sources.", new object[]
            {
               "Create Sheet"
            });
         }

         // With no CREATE TABLE statement, the context inputs are the whole request and no
         // sheet-name or existence checks run.
         if (Parser.GetCreateTable() == null) {
            CreateFromInputs(Context);
         } else {
            CreateSheet(Properties, Parser.GetCreateTable());
         }

         if (Connection.GetBoolProperty("AutoReopenFile", true)) {
            Context.ExecuteCommand(new CloseCommand(), Properties, new SuccessResultReader());
         }
      }

      private void CreateFromInputs(ConnectionContext context) {
         context.Invoke(new CreateCommand(), context.GetInputs());
      }

      private void CreateSheet(JsonNodeBuilder properties, SqlCreateTableStatement statement) {
         JsonNodeBuilder request = JsonObjectFactory.Create();
         string sheet = statement.GetTableName();
         if (AttributeMatcher.IsNullOrEmpty(sheet)) {
            throw ExcelMessages.CreateException("CreateWorksheetException", "Sheet is invalid: {0}", new object[]
            {
               sheet
            });
         }

         // The sheet name is compared ignoring case. Under IF NOT EXISTS an existing sheet returns
         // quietly without sending a request; otherwise an existing sheet is an error.
         if (ExcelCommandBase.TableExists(Connection, sheet)) {
            if (statement.GetCreateIfNotExists()) {
               return;
            }

            if (!statement.GetCreateIfNotExists()) {
               throw ExcelMessages.CreateException("CreateWorksheetException", "The \"{0}\" sheet already exists.", new object[]
               {
                  sheet
               });
            }
         }

         request.SetAttribute("file", properties.GetAttribute("file"));
         request.SetAttribute("sheet", sheet);
         TextBuffer names = new TextBuffer();
         TextBuffer formats = new TextBuffer();
         foreach (SqlColumnDefinition column in statement.GetColumnDefinitions()) {
            // The separator is written before every column except the first, so the two lists stay
            // aligned by position. For example, Id INTEGER and Created DATE give "Id,Created" and
            // "#.######,m/d/yyyy h:mm".
            if (names.Length() != 0) {
               names.Append(",");
               formats.Append(",");
            }

            names.Append(column.ColumnName);
            formats.Append(GetColumnFormat(column.DataType));
         }

         request.SetAttribute("columnnames", names.ToString());
         request.SetAttribute("columnformats", formats.ToString());
         request.SetAttribute("overwrite", "true");
         Context.Invoke(new CreateCommand(), request);
      }

      private string GetColumnFormat(string dataType)
      {
         // Type names are matched ignoring case. Numeric types get a number format and TIMESTAMP,
         // DATE and TIME get a date-time format. Any other type name falls through to "@", the
         // text format.
         if (AttributeMatcher.EqualsIgnoreCase(dataType, "INTEGER") || AttributeMatcher.EqualsIgnoreCase(dataType, "SMALLINT") || AttributeMatcher.EqualsIgnoreCase(dataType, "BIGINT") || AttributeMatcher.EqualsIgnoreCase(dataType, "BIT") || AttributeMatcher.EqualsIgnoreCase(dataType, "DECIMAL") || AttributeMatcher.EqualsIgnoreCase(dataType, "DOUBLE") || AttributeMatcher.EqualsIgnoreCase(dataType, "FLOAT")) {
            return "#.######";
         }

         return AttributeMatcher.EqualsIgnoreCase(dataType, "TIMESTAMP") || AttributeMatcher.EqualsIgnoreCase(dataType, "DATE") || AttributeMatcher.EqualsIgnoreCase(dataType, "TIME") ? "m/d/yyyy h:mm" : "@";
      }
   }
}
