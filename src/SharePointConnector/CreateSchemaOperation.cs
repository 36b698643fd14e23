using System.IO;
using System.Text;
using System.Xml;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The registered operation COREOPS.CREATESCHEMA (EXEC CreateSchema TableName=..., FileName=...):
    /// writes a schema file listing the columns of a sheet and reports the result. Without a
    /// FileName the file is TableName.rsd in the connection's Location folder.
    /// </summary>
    internal class CreateSchemaOperation : ICommand
    {
        public void Execute(ConnectionContext context)
        {
            // The cast throws InvalidCastException if the context holds any other connection type.
            ConnectionContext2 connection = (ConnectionContext2)context.GetObject("connection");
            string table = context.GetInput("TableName");
            if (AttributeMatcher.IsNullOrEmpty(table))
            {
                throw new ProviderException("ExecuteException", "The TableName input is required.");
            }
            string file = context.GetInput("FileName");
            if (AttributeMatcher.IsNullOrEmpty(file))
            {
                // With no Location this yields a bare relative name resolved against the working
                // directory. For example, Location "C:\schemas" and TableName "Sheet1" give
                // "C:\schemas\Sheet1.rsd".
                file = Path.Combine(connection.GetConnectionProperty("Location") ?? "", table + ".rsd");
            }
            ColumnInfo[] columns = connection.GetColumns(null, null, table);
            // UTF-8 without a byte order mark.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            // Creating the writer from a path overwrites any existing file of that name.
            using (XmlWriter writer = XmlWriter.Create(file, settings))
            {
                writer.WriteStartElement("api", "script", "http://apiscript.com/ns?v1");
                writer.WriteStartElement("api", "info", "http://apiscript.com/ns?v1");
                writer.WriteAttributeString("title", table);
                foreach (ColumnInfo column in columns)
                {
                    writer.WriteStartElement("attr");
                    writer.WriteAttributeString("name", column.GetColumnName());
                    // Every column is declared as string, whatever its source type.
                    writer.WriteAttributeString("xs", "type", "http://www.w3.org/2001/XMLSchema", "string");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // Outputs are set only after the writer is disposed, so a failed write throws before
            // any record is pushed.
            context.SetOutput("Result", "Success");
            context.SetOutput("FileName", file);
            context.PushRecord();
        }
    }
}
