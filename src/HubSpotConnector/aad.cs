using System.Xml;

namespace HubSpotConnector
{
    /// <summary>
    /// Lists the columns of a legacy table (K) from LegacyTables.rsd: TableName, ColumnName,
    /// DataTypeName, IsKey, IsReadOnly, Description and the column's other attributes; the
    /// table's other:endpoint goes with each column.
    /// </summary>
    internal class aad : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            Ew(d);
            foreach (XmlElement table in aat.Tables())
            {
                if (!StringUtil.EqualsIgnoreCase(table.GetAttribute("name"), K)) continue;
                foreach (XmlElement column in table.GetElementsByTagName("column"))
                {
                    T.SetColumnValue("TableName", table.GetAttribute("name"));
                    T.SetColumnValue("ColumnName", column.GetAttribute("name"));
                    T.SetColumnValue("DataTypeName", StringUtil.Coalesce(column.GetAttribute("type"), "string"));
                    T.SetColumnValue("IsKey", "" + StringUtil.ParseBool(column.GetAttribute("key"), false));
                    T.SetColumnValue("IsReadOnly", "" + StringUtil.ParseBool(column.GetAttribute("readonly"), false));
                    T.SetColumnValue("Description", column.GetAttribute("description"));
                    T.SetColumnValue("other:endpoint", table.GetAttribute("other:endpoint"));
                    foreach (XmlAttribute attribute in column.Attributes)
                        if (attribute.Name.StartsWith("other:")) T.SetColumnValue(attribute.Name, attribute.Value);
                    T.WriteRow();
                }
                return;
            }
            throw new ConnectorException("404", "The table " + K + " was not found.");
        }
    }
}
