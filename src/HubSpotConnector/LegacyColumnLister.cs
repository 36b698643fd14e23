using System.Xml;

namespace HubSpotConnector
{
    /// <summary>
    /// Lists the columns of a legacy table (TableName) from LegacyTables.rsd: TableName, ColumnName,
    /// DataTypeName, IsKey, IsReadOnly, Description and the column's other attributes; the
    /// table's other:endpoint goes with each column.
    /// </summary>
    internal class LegacyColumnLister : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            foreach (XmlElement table in LegacyTableLister.Tables())
            {
                // Table names match without regard to case. Only the first matching table is
                // listed.
                if (!StringUtil.EqualsIgnoreCase(table.GetAttribute("name"), TableName)) continue;
                foreach (XmlElement column in table.GetElementsByTagName("column"))
                {
                    Context.SetColumnValue("TableName", table.GetAttribute("name"));
                    Context.SetColumnValue("ColumnName", column.GetAttribute("name"));
                    // A column without a type attribute is reported as string.
                    Context.SetColumnValue("DataTypeName", StringUtil.Coalesce(column.GetAttribute("type"), "string"));
                    Context.SetColumnValue("IsKey", "" + StringUtil.ParseBool(column.GetAttribute("key"), false));
                    Context.SetColumnValue("IsReadOnly", "" + StringUtil.ParseBool(column.GetAttribute("readonly"), false));
                    Context.SetColumnValue("Description", column.GetAttribute("description"));
                    Context.SetColumnValue("other:endpoint", table.GetAttribute("other:endpoint"));
                    // Set after the table's other:endpoint, so a column attribute of that name
                    // overrides the table's value.
                    foreach (XmlAttribute attribute in column.Attributes)
                        if (attribute.Name.StartsWith("other:")) Context.SetColumnValue(attribute.Name, attribute.Value);
                    Context.WriteRow();
                }
                // A matched table with no columns writes nothing and raises no error.
                return;
            }
            throw new ConnectorException("404", "The table " + TableName + " was not found.");
        }
    }
}
