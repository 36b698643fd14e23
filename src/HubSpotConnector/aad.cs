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
                    T.hJ("TableName", table.GetAttribute("name"));
                    T.hJ("ColumnName", column.GetAttribute("name"));
                    T.hJ("DataTypeName", StringUtil.Coalesce(column.GetAttribute("type"), "string"));
                    T.hJ("IsKey", "" + StringUtil.ParseBool(column.GetAttribute("key"), false));
                    T.hJ("IsReadOnly", "" + StringUtil.ParseBool(column.GetAttribute("readonly"), false));
                    T.hJ("Description", column.GetAttribute("description"));
                    T.hJ("other:endpoint", table.GetAttribute("other:endpoint"));
                    foreach (XmlAttribute attribute in column.Attributes)
                        if (attribute.Name.StartsWith("other:")) T.hJ(attribute.Name, attribute.Value);
                    T.Nz();
                }
                return;
            }
            throw new ConnectorException("404", "The table " + K + " was not found.");
        }
    }
}
