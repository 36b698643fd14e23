/*
 * Runs a DROP against a worksheet. It applies the same aggregate-file and cloud-source checks as
 * CREATE and requires a non-empty sheet name that already exists. It then sends an AddSheetCommand
 * request for that sheet with overwrite set to true. When AutoReopenFile is on, which is the
 * default, the file is closed afterwards.
 */
using EvdeFen.Sql;

namespace SharePointConnector
{
   internal class DropSheetCommand : ExcelCommandBase, ICommand
   {
      public string GetCommandText()
      {
         return "";
      }

      public void Execute(ConnectionContext context) {
         Initialize(context);
         // These read the same context objects that Initialize already stored in Parser and
         // Connection.
         SqlParser parser = (SqlParser) Context.GetObject("query");
         ConnectionContext2 connection = (ConnectionContext2) Context.GetObject("connection");
         SqlDropStatement drop = parser.GetDrop();
         if (AttributeMatcher.ParseBool(Properties.GetAttribute("AggregateFiles"), false)) {
            throw ExcelMessages.CreateException("ExecuteOperationException", "The operations CREATE, DROP, INSERT, UPDATE, DELETE are not permitted when AggregateFiles is set to true.", System.Array.Empty<object>());
         }

         if (!AttributeMatcher.IsNullOrEmpty((string)DataTypeConverter.GetValue(DataTypeConverter.GetConfigStore(Context), "TemporaryExcelFilePath"))) {
            throw ExcelMessages.CreateException("ExecuteOperationException", "The [{0}] operation is not supported for cloud sources.", new object[]
            {
               "Drop Sheet"
            });
         }

         string sheet = drop.GetTableName();
         if (AttributeMatcher.IsNullOrEmpty(sheet)) {
            throw ExcelMessages.CreateException("DropWorksheetException", "Sheet is invalid: {0}", new object[]
            {
               sheet
            });
         }

         // Unlike CREATE IF NOT EXISTS, there is no quiet path here: a sheet missing from the
         // table list, compared ignoring case, always throws.
         if (!ExcelCommandBase.TableExists(connection, sheet)) {
            throw ExcelMessages.CreateException("DropWorksheetException", "The \"{0}\" sheet does not exist", new object[]
            {
               sheet
            });
         }

         JsonNodeBuilder request = JsonObjectFactory.Create();
         request.SetAttribute("file", Properties.GetAttribute("file"));
         request.SetAttribute("sheet", sheet);
         request.SetAttribute("overwrite", "true");
         // The drop is sent as an AddSheetCommand for the named sheet with overwrite set to true,
         // carrying the first input file from the shared properties.
         Context.Invoke(new AddSheetCommand(), request);
         if (Connection.GetBoolProperty("AutoReopenFile", true)) {
            Context.ExecuteCommand(new CloseCommand(), Properties, new SuccessResultReader());
         }
      }
   }
}
