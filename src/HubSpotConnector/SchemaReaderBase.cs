using System.Xml;

namespace HubSpotConnector
{
    /// <summary>
    /// Lists the columns of one table (TableName): Initialize takes in the settings, ResolveTable finds the
    /// table (H) and the request that reads its fields (RequestUrl, RequestOptions; s is false when no request is
    /// needed), the shared columns its GetSharedColumns names come first, OpenSafely sends the
    /// request and AddColumn takes each field, WriteColumnMetadata writes the rows.
    /// </summary>
    internal class SchemaReaderBase : ConnectorBase, ConnectorBase2, IPageConsumer
    {
        protected EvdeFen.Sql.TableInfo H;
        protected bool s = true;
        protected SchemaList<ColumnDefinition> l = new SchemaList<ColumnDefinition>();

        public void Execute(IConnectionSettings d)
        {
            // Order matters: settings first, then the table, then shared columns. The shared
            // columns are thus listed before the fields the request adds.
            Initialize(d);
            ResolveTable();
            AddSharedColumns();
            // The field request is sent only when s is true and a URL is set.
            if (s && !StringUtil.IsNullOrEmpty(RequestUrl)) OpenSafely();
            WriteColumnMetadata();
        }

        public virtual void Initialize(IConnectionSettings settings)
        {
            LoadSettings(settings);
            // The list is reset on each run, so a reused reader keeps no columns from an earlier
            // table.
            l = new SchemaList<ColumnDefinition>();
        }

        public virtual void ResolveTable()
        {
            H = DataConnection.GetSchemaTables(DataConnection.GetCatalogName(), DataConnection.GetSchemaName(), TableName, false).v(TableName);
        }

        public virtual FormParameters GetSharedColumns() => new FormParameters();

        /// <summary>Sends the request for the table's fields.</summary>
        public virtual void OpenSafely()
        {
            // These values overwrite any of the same names already in Parameters.
            Parameters.SetValue("url", RequestUrl);
            Parameters.SetValue("requesttype", "GET");
            Parameters.SetValue("repeatelement", RequestOptions.RepeatPath());
            // Each field row comes back through HandleResponse, which passes it to AddColumn.
            Context.ExecuteRequest(new RequestExecutor(), Parameters, this);
        }

        public virtual void AddColumn(IResponse property)
        {
            // The field's name serves as both the column name and the internal name.
            ColumnDefinition column = new ColumnDefinition(property.GetValue("name"), TableName, DataConnection.GetSchemaName(), DataConnection.GetCatalogName());
            column.i(property.GetValue("name"));
            l.Add(column);
        }

        public void HandleResponse(IResponse row) => AddColumn(row);

        /// <summary>One metadata row per column.</summary>
        public virtual void WriteColumnMetadata()
        {
            foreach (ColumnDefinition column in l)
            {
                // A column with an empty table name falls back to this reader's table.
                Context.SetColumnValue("TableName", StringUtil.Coalesce(column.L(), TableName));
                Context.SetColumnValue("ColumnName", column.D());
                Context.SetColumnValue("DataTypeName", column.v());
                Context.SetColumnValue("IsKey", "" + column.r());
                Context.SetColumnValue("IsReadOnly", "" + column.P());
                Context.SetColumnValue("other:internalname", column.U());
                Context.WriteRow();
            }
        }

        /// <summary>Adds the columns of the shared-columns resource named for the table.</summary>
        private void AddSharedColumns()
        {
            // The resource is looked up by the lower-cased table name. A null table name looks up
            // "".
            string resource = (string)GetSharedColumns().Get((TableName ?? "").ToLower());
            string text = StringUtil.IsNullOrEmpty(resource) ? null : ResourceLoader.Text(resource);
            // With no resource named, or no text for it, no shared columns are added.
            if (text == null) return;
            XmlDocument document = new XmlDocument();
            // LoadXml throws XmlException on malformed text.
            document.LoadXml(text);
            // GetElementsByTagName finds "column" elements at any depth, in document order.
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("column"))
            {
                ColumnDefinition column = new ColumnDefinition(element.GetAttribute("name"), TableName, DataConnection.GetSchemaName(), DataConnection.GetCatalogName());
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    switch (attribute.Name)
                    {
                        // The name was already given to the constructor.
                        case "name": break;
                        case "type": column.m(attribute.Value); break;
                        // Text that is not a recognized boolean gives false, as does a missing
                        // value.
                        case "key": column.K = StringUtil.ParseBool(attribute.Value, false); break;
                        case "readonly": column.V = StringUtil.ParseBool(attribute.Value, false); break;
                        case "internalname": column.i(attribute.Value); break;
                        case "description": column.H(attribute.Value); break;
                        case "other:filterable": column.G(StringUtil.ParseBool(attribute.Value, false)); break;
                        // Any other attribute is passed on under its own name and value.
                        default: column.D(attribute.Name, attribute.Value); break;
                    }
                }
                l.Add(column);
            }
        }
    }
}
