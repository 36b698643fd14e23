using System;
using System.Collections;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// The session behind a connection: its properties, its data access while open, its logger and
	/// transaction state. The derived session decides which data access serves it. To the SQL
	/// engine it is the connection: its metadata is its data access's, its functions the registered ones.
	/// </summary>
	internal abstract class ProviderConnection : IDataConnection
	{
		private static int lastId;
		private static TokenStoreWrapper tokenStoreFactory;

		internal ConnProps connectionProperties = new ConnProps();
		internal readonly Hashtable LastResult = new Hashtable();
		private readonly string id = "Conn" + System.Threading.Interlocked.Increment(ref lastId);
		private readonly StatementFactory factory = new StatementFactory();
		private IDataAccess dataAccess;
		private ILogger logger;
		private ISchemaSource schemaDefinition;
		private bool inTransaction;
		private int isolationLevel;

		/// <summary>
		/// The most rows a query returns; -1 for no limit.
		/// </summary>
		internal int MaxRows = -1;

		internal abstract IDataAccess CreateDataAccess();

		internal void LoadProperties(ConnProps properties) {
			connectionProperties = properties;
			MaxRows = GetPropertyInt32("MaxRows", -1);
			if (MaxRows == 0)
				MaxRows = -1;
		}

		/// <summary>
		/// The property as text: "" for a property not set.
		/// </summary>
		internal string GetConnectionProperty(string name) {
			object value;
			return name != null && connectionProperties.TryGetValue(name, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : "";
		}

		internal void SetConnectionProperty(string name, string value) {
			connectionProperties.put(name, value);
		}

		internal int GetPropertyInt32(string name, int defaultValue) {
			int value;
			return Int32.TryParse(GetConnectionProperty(name), out value) ? value : defaultValue;
		}

		internal int GetConnectionTimeout() {
			return GetPropertyInt32("Timeout", 60);
		}

		internal string GetCatalogName() {
			return "CData";
		}

		/// <summary>
		/// The session's id, as log lines name it.
		/// </summary>
		internal string GetSessionId() {
			return id;
		}

		internal StatementFactory GetFactory() {
			return factory;
		}

		/// <summary>
		/// Connects a data access for the session; a failure leaves the session closed.
		/// </summary>
		internal void Open() {
			if (dataAccess != null)
				return;
			IDataAccess da = CreateDataAccess();
			da.Connect();
			dataAccess = da;
		}

		internal void Close() {
			IDataAccess da = dataAccess;
			dataAccess = null;
			inTransaction = false;
			if (da != null)
				da.Disconnect();
		}

		internal bool IsOpen() {
			return dataAccess != null;
		}

		internal bool isConnected() {
			return IsOpen();
		}

		internal IDataAccess getDataAccess() {
			return dataAccess;
		}

		/// <summary>
		/// The metadata cache of the session's CacheLocation; created when create is set, otherwise
		/// null until some session created it.
		/// </summary>
		internal IDataAccess GetMetadataCache(bool create) {
			return MetadataCacheAccess.For(GetConnectionProperty("CacheLocation"), create);
		}

		/// <summary>
		/// JSON sessions run no transactions; other options come from the connection properties.
		/// </summary>
		internal object GetOptions(DbOptions option, object defaultValue) {
			if (option == DbOptions.SupportTransaction)
				return false;
			string value = GetConnectionProperty(option.ToString());
			return value.Length == 0 ? defaultValue : value;
		}

		internal bool GetBoolOption(DbOptions option, bool defaultValue) {
			object value = GetOptions(option, defaultValue);
			return value is bool ? (bool)value : PlatformFilter.ToBoolean(Convert.ToString(value), defaultValue);
		}

		internal void SetTransactionIsolationLevel(int level) {
			isolationLevel = level;
			if (dataAccess != null)
				dataAccess.SetIsolationLevel(level);
		}

		internal void StartTransaction() {
			dataAccess.BeginTransaction();
			inTransaction = true;
		}

		internal void CommitTransaction() {
			if (inTransaction && dataAccess != null)
				dataAccess.CommitTransaction();
			inTransaction = false;
		}

		internal void RollbackTransaction() {
			if (inTransaction && dataAccess != null)
				dataAccess.RollbackTransaction();
			inTransaction = false;
		}

		internal ILogger GetLogger() {
			return logger;
		}

		internal ILogger getLogger() {
			return logger;
		}

		internal void SetLogger(ILogger logger) {
			this.logger = logger;
		}

		internal void SetSchemaDefinition(ISchemaSource definition) {
			schemaDefinition = definition;
		}

		internal static void SetTokenStoreFactory(TokenStoreWrapper factory) {
			tokenStoreFactory = factory;
		}

		string IDataConnection.GetCatalogName() { return GetCatalogName(); }
		string IDataConnection.GetSchemaName() { return null; }
		HubSpotConnector.SchemaList<string> IDataConnection.ListConnectionPropertyNames() { HubSpotConnector.SchemaList<string> names = new HubSpotConnector.SchemaList<string>(); names.AddRange(connectionProperties.Keys); return names; }
		string IDataConnection.GetConnectionProperty(string name) { return GetConnectionProperty(name); }
		void IDataConnection.SetConnectionProperty(string name, string value) { SetConnectionProperty(name, value); }
		CatalogInfo[] IDataConnection.GetCatalogs() { return dataAccess.GetCatalogs(); }
		SchemaInfo[] IDataConnection.GetSchemas(string catalog) { return dataAccess.GetSchemas(catalog); }
		TableInfo[] IDataConnection.GetTables(string catalog, string schema, string table) { return dataAccess.GetTables(catalog, schema, table, null); }
		TableInfo[] IDataConnection.GetViews(string catalog, string schema, string view) { return dataAccess.GetTables(catalog, schema, view, new string[] { "VIEW" }); }
		ColumnInfo[] IDataConnection.GetColumns(string catalog, string schema, string table) { return dataAccess.GetColumns(catalog, schema, table); }
		SpInfo[] IDataConnection.GetProcedures(string catalog, string schema, string procedure) { return dataAccess.GetProcedures(catalog, schema, procedure); }
		SpParameterInfo[] IDataConnection.GetProcedureParameters(string catalog, string schema, string procedure) { return dataAccess.GetProcedureParameters(catalog, schema, procedure); }
		object IDataConnection.GetDbOption(DbOptions option) { return GetOptions(option, null); }
		void IDataConnection.RegisterFunction(IFunction function) { FunctionRegistry.Register(function); }
		IFunctionResolver IDataConnection.GetFunctionResolver(SqlStatement statement) { return new FunctionRegistry(); }
		ILogger IDataConnection.GetLogger() { return logger; }
	}
}
