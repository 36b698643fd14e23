/*
 * Lists the tables a file offers. A sheet-list reader reports each sheet or named range through
 * ReceiveRow, after which each DefineTableName value in Properties is reported as a defined table.
 * Execute does nothing when DataTypeConverter.IsReady is false. filePath is resolved in Execute
 * and attached to every sheet row as other:uri, so it must be set before rows arrive.
 */
using System;

namespace SharePointConnector
{
    internal class TableListCommand : ExcelCommandBase, ICommand, IConnectionCommand
    {
        private String filePath;

        public String GetTag()
        {
            return "";
        }

        public void Execute(ConnectionContext handler)
        {
            if (!DataTypeConverter.IsReady(handler))
            {
                return;
            }

            Initialize(handler);

            filePath = StoragePathHelper.ResolveUri(Connection, Properties);
            // A requested TableName is passed on to the reader only when it is set.
            String tableName = Context.GetProp("TableName");
            if (!AttributeMatcher.IsNullOrEmpty(tableName))
            {
                Properties.Put("TableName", tableName);
            }

            Properties.Put("includecustomnames", "true");
            Context.ExecuteTransferProcedure(new SheetListReader(), Properties, this);
            // DefineTableName values are read from Properties after the reader has returned.
            for (int i = 0,
                j = Properties.GetCount("DefineTableName"); i < j; i++)
            {
                String definedTableName = Properties.GetValueAt("DefineTableName", i);
                Context.SetAttribute("TableName", definedTableName);
                Context.SetAttribute("TableType", "TABLE");
                Context.SetAttribute("Description",
                        "Retrieve data from the \"" + definedTableName + "\" defined table.");
                Context.ProcessResult();
            }

            // The catalog and schema names are set after the last ProcessResult, with no
            // ProcessResult call following them here.
            Context.SetAttribute("BaseCatalogName", Connection.GetCatalogName());
            Context.SetAttribute("BaseSchemaName", Connection.GetSchemaName());
        }

        public void ReceiveRow(JsonNodeBuilder va)
        {
            String name = va.GetValue("sheet");
            Context.SetAttribute("TableName", name);
            Context.SetAttribute("TableType", "TABLE");
            Context.SetAttribute("IsHidden",
                AttributeMatcher.BoolToString(AttributeMatcher.ToBoolean(va.GetValue("IsHidden"), false)));

            String formula = va.GetValue("value");
            Context.SetAttribute("Description",
                AttributeMatcher.IsNullOrEmpty(formula) ? "Retrieve data from the \"" + name + "\" sheet. " :
                "Retrieve data from the \"" + name + "\" named range. The range is \"" + formula + "\"");
            Context.SetAttribute("other:sheet", name);
            // Each StorageExtraInfo entry is added as other:<key> unless the received row already
            // has a non-empty value under that name.
            PropertyDictionary extraInfo = (PropertyDictionary)Context.GetProperty("StorageExtraInfo");
            if (extraInfo != null)
            {
                IDataValueProvider keys = AttributeMatcher.GetKeys(extraInfo);
                while (keys.HasValue())
                {
                    String key = (String)keys.GetValue();
                    String newKey = "other:" + key;
                    if (AttributeMatcher.IsNullOrEmpty(va.GetValue(newKey)))
                    {
                        Context.SetAttribute(newKey, (String)extraInfo.Get(key));
                    }
                }
            }

            Context.SetAttribute("other:uri", filePath);
            Context.ProcessResult();
        }
    }
}
