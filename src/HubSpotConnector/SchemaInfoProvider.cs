using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The tables of a schema: f adds one, v finds one by name (an error when there is none),
    /// x gives all, MB one attribute of a table.
    /// </summary>
    internal class SchemaInfoProvider
    {
        private readonly List<TableInfo> tables = new List<TableInfo>();

        public void f(TableInfo table)
        {
            if (table != null) tables.Add(table);
        }

        public TableInfo v(string name)
        {
            foreach (TableInfo table in tables)
                if (StringUtil.EqualsIgnoreCase(table.GetTableName(), name)) return table;
            throw new ConnectorException("500", "The table " + name + " was not found.");
        }

        public TableInfo[] x() => tables.ToArray();

        public string MB(string table, string attribute) => v(table).GetExtraInfo(attribute);
    }
}
