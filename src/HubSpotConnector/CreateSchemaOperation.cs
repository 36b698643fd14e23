using System.IO;
using System.Xml;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// CreateSchema: writes the columns of a table (TableName) to a schema file (FileName, else
    /// TableName.rsd in the Location property's folder) in the form SharedColumnsInternal.rsd has;
    /// one row with Result and FileName.
    /// </summary>
    internal class CreateSchemaOperation : ConnectorBase2
    {
        public void Execute(IConnectionSettings d)
        {
            ConnectionSettings connection = (ConnectionSettings)d.GetObject("connection");
            string table = d.GetProperty("TableName");
            if (StringUtil.IsNullOrEmpty(table)) throw new ConnectorException("500", "TableName is required to create a schema file.");
            string file = d.GetProperty("FileName");
            if (StringUtil.IsNullOrEmpty(file))
                file = Path.Combine(System.Environment.ExpandEnvironmentVariables(StringUtil.Coalesce(connection.GetConnectionProperty("Location"), ".")), table + ".rsd");
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("columns");
            root.SetAttribute("xmlns:other", "urn:hubspotconnector:other");
            document.AppendChild(root);
            foreach (ColumnInfo column in connection.GetColumns(connection.GetCatalogName(), connection.GetSchemaName(), table))
            {
                XmlElement element = document.CreateElement("column");
                element.SetAttribute("name", column.GetColumnName());
                element.SetAttribute("type", column.GetDataTypeName());
                if (column.GetIsKey()) element.SetAttribute("key", "true");
                if (column.GetIsReadonly()) element.SetAttribute("readonly", "true");
                // The column's other:internalname extra info is written as a plain internalname
                // attribute.
                if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo("other:internalname"))) element.SetAttribute("internalname", column.GetExtraInfo("other:internalname"));
                if (!StringUtil.IsNullOrEmpty(column.GetDescription())) element.SetAttribute("description", column.GetDescription());
                root.AppendChild(element);
            }
            // The folder is created first because XmlDocument.Save does not create missing
            // directories. A relative FileName resolves against the working directory.
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            document.Save(file);
            // Reached only after the file is saved; any earlier failure throws, and no row is
            // written.
            d.SetColumnValue("Result", "Success");
            d.SetColumnValue("FileName", file);
            d.WriteRow();
        }
    }
}
