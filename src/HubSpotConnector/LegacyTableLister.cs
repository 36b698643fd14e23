using System.Xml;

namespace HubSpotConnector
{
    /// <summary>
    /// Lists the tables of the legacy API: one row per table of the schema resource
    /// LegacyTables.rsd (TableName, TableType, Description and the table's other attributes).
    /// </summary>
    internal class LegacyTableLister : ConnectorBase, ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            foreach (XmlElement table in Tables())
            {
                Context.SetColumnValue("TableName", table.GetAttribute("name"));
                Context.SetColumnValue("TableType", "TABLE");
                foreach (XmlAttribute attribute in table.Attributes)
                    if (attribute.Name != "name") Context.SetColumnValue(attribute.Name, attribute.Value);
                Context.WriteRow();
            }
        }

        /// <summary>The table elements of the schema resource.</summary>
        internal static XmlNodeList Tables()
        {
            string text = ResourceLoader.Text("LegacyTables.rsd");
            if (text == null) throw new ConnectorException("500", "The schema resource LegacyTables.rsd is missing.");
            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            return document.DocumentElement.GetElementsByTagName("table");
        }
    }
}
