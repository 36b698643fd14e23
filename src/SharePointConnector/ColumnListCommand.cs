/*
 * Fetches a table's header with a one-record limit and reports column metadata to the caller's
 * context. Execute runs the header command and passes itself as the row target, then sets the base
 * catalog and schema names.
 */
using System;

namespace SharePointConnector
{
    /// <summary>
    /// Lists a table's columns through the header command.
    /// </summary>
    internal class ColumnListCommand : ExcelCommandBase, ICommand, IConnectionCommand
    {
        public string GetTag()
        {
            return "";
        }

        public void Execute(ConnectionContext handler)
        {
            Initialize(handler);

            // HeaderOnly together with a limit of 1 asks the header command for at most one record
            // instead of the table's data.
            Properties.Put("HeaderOnly", "true");
            Properties.Put("limit", "1");

            // find 1 records
            ICommand processor = Selector.SelectCommand().CreateHeaderCommand();
            Context.ExecuteTransferProcedure(processor, Properties, this);
            Context.SetAttribute("BaseCatalogName",
                Connection.GetCatalogName());
            Context.SetAttribute("BaseSchemaName",
                Connection.GetSchemaName());
        }

        public void ReceiveRow(JsonNodeBuilder va)
        {
            // only one line
            String internalColumnName = va.GetValue("internalcolumnname");
            // The internal column name is attached only when it is present, but ProcessResult
            // still runs for every received row.
            if (!AttributeMatcher.IsNullOrEmpty(internalColumnName))
            {
                Context.SetAttribute("other:internalcolumnname", internalColumnName);
            }

            Context.ProcessResult();
        }
    }
}
