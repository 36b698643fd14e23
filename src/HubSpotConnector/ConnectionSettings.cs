using System;
using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The connection a handler runs on: its properties (names without regard to case), its
    /// engine options and its metadata, which it reads through its data access (ApiRequester).
    /// GetBoolProperty and GetIntProperty read a property as a boolean or a number; CheckPermissions checks an operation against the
    /// ProviderPermissions property; GetSchemaTables gives the tables of the schema.
    /// </summary>
    internal class ConnectionSettings : IDataConnection
    {
        private readonly Hashtable properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        private readonly Hashtable options = new Hashtable();
        private readonly List<IFunction> functions = new List<IFunction>();
        private SchemaInfoProvider tables;
        private ProviderOptionsBase extension;

        public ConnectionSettings(IDictionary properties)
        {
            if (properties != null)
                foreach (DictionaryEntry entry in properties) this.properties[Convert.ToString(entry.Key)] = Convert.ToString(entry.Value);
        }

        /// <summary>The data access the metadata is read through.</summary>
        internal ApiRequester Access { get; set; }

        internal ILogger Logger { get; set; }

        public string GetCatalogName() => "CData";

        public string GetSchemaName() => StringUtil.Coalesce(GetConnectionProperty("Schema"), "HubSpotV3");

        public SchemaList<string> ListConnectionPropertyNames()
        {
            SchemaList<string> names = new SchemaList<string>();
            foreach (object key in properties.Keys) names.Add((string)key);
            return names;
        }

        public string GetConnectionProperty(string name) => (string)properties[name];

        public void SetConnectionProperty(string name, string value) => properties[name] = value;

        public bool GetBoolProperty(string name, bool def) => StringUtil.ParseBool(GetConnectionProperty(name), def);

        public int GetIntProperty(string name, int def) => StringUtil.ParseInt(GetConnectionProperty(name), def);

        /// <summary>
        /// Refuses the operation when ProviderPermissions (default All) does not list each of the
        /// comma-separated permissions it needs.
        /// </summary>
        public void CheckPermissions(string permissions, string operation)
        {
            string granted = StringUtil.Coalesce(GetConnectionProperty("ProviderPermissions"), "All");
            if (StringUtil.EqualsIgnoreCase(granted, "All")) return;
            string[] grantedList = StringUtil.SplitList(granted, true, ',');
            foreach (string needed in StringUtil.SplitList(permissions, true, ','))
            {
                if (!StringUtil.ContainsItem(grantedList, needed, true))
                    throw new ConnectorException("403", "The operation " + operation + " needs the permission " + needed + ", which ProviderPermissions does not grant.");
            }
        }

        /// <summary>The tables of the schema, read once through the data access.</summary>
        public SchemaInfoProvider GetSchemaTables(string catalog, string schema, string table, bool refresh)
        {
            if (tables == null || refresh)
            {
                SchemaInfoProvider found = new SchemaInfoProvider();
                foreach (TableInfo info in Access.GetTables(catalog, schema, null, null)) found.f(info);
                tables = found;
            }
            return tables;
        }

        public CatalogInfo[] GetCatalogs() => Access.GetCatalogs();

        public SchemaInfo[] GetSchemas(string catalog) => Access.GetSchemas(catalog);

        public TableInfo[] GetTables(string catalog, string schema, string table) => Access.GetTables(catalog, schema, table, null);

        public TableInfo[] GetViews(string catalog, string schema, string view) => Access.GetTables(catalog, schema, view, new string[] { "VIEW" });

        public ColumnInfo[] GetColumns(string catalog, string schema, string table) => Access.GetColumns(catalog, schema, table);

        public SpInfo[] GetProcedures(string catalog, string schema, string procedure) => Access.GetProcedures(catalog, schema, procedure);

        public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) => Access.GetProcedureParameters(catalog, schema, procedure);

        /// <summary>
        /// An option set on the connection, else the one the provider's option sets give for its
        /// Schema (DbOptions.ProviderOptionsExtensionClass), else the factory's.
        /// </summary>
        public object GetDbOption(DbOptions option)
        {
            if (options.ContainsKey(option)) return options[option];
            if (extension == null)
            {
                extension = (ProviderOptionsBase)Activator.CreateInstance((Type)HubSpotDataAccessFactory.OptionBuilder.Get(DbOptions.ProviderOptionsExtensionClass), true);
                extension.SetDataConnection(this);
                extension.Initialize();
            }
            return extension.GetConfig(option) ?? HubSpotDataAccessFactory.OptionBuilder.Get(option);
        }

        public void SetDbOption(DbOptions option, object value) => options[option] = value;

        public void RegisterFunction(IFunction function) => functions.Add(function);

        public IFunctionResolver GetFunctionResolver(SqlStatement statement) => null;

        public ILogger GetLogger() => Logger;
    }
}
