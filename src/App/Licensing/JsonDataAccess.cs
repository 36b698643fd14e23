using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// The data of a JSON session: the tables read from the document at URI (see
	/// JsonDocumentReader), queried with SELECT through the shared SQL engine, and the built-in
	/// procedures CreateSchema and SyncCache. The document is read-only.
	/// </summary>
	internal sealed class JsonDataAccess : IDataAccess
	{
		private const string Catalog = "CData";
		private const string Schema = "JSON";

		private readonly ProviderConnection connection;
		/// <summary>
		/// Null until Connect and after Disconnect; Tables() throws while it is null.
		/// </summary>
		private List<JsonDocumentReader.Table> tables;

		public JsonDataAccess(ProviderConnection connection) {
			this.connection = connection;
		}

		/// <summary>
		/// The connection properties as the settings of the document reader and the procedures.
		/// </summary>
		internal ConnectionParameters Settings() {
			ConnectionParameters settings = new ConnectionParameters();
			foreach (string name in connection.connectionProperties.Keys)
				settings.Set(name, connection.GetConnectionProperty(name));
			return settings;
		}

		public void Connect() {
			// All documents are read and kept in memory until Disconnect.
			tables = new JsonDocumentReader(Settings()).Read();
		}

		public void Disconnect() {
			tables = null;
		}

		public void Reset() {
			// Re-reads the document, so changes made since Connect become visible.
			Connect();
		}

		public void TestConnection() {
			// Reads and discards the tables. A missing URI, a missing file or invalid JSON
			// surfaces as the reader's exception.
			new JsonDocumentReader(Settings()).Read();
		}

		public IDataAccess GetNext() { return null; }
		public int GetIsolationLevel() { return (int)IsolationLevel.Unspecified; }
		public bool GetAutoCommit() { return true; }
		public void SetAutoCommit(bool commitOption) { }
		public void SetIsolationLevel(int level) { }
		public void CancelQuery(IDataStatement statement) { }

		public void BeginTransaction() {
			throw new DataException("JSONConnection", "Transactions are not supported by the JSON provider.");
		}

		/// <summary>
		/// Commit and rollback throw the same error as BeginTransaction.
		/// </summary>
		public void CommitTransaction() {
			BeginTransaction();
		}

		public void RollbackTransaction() {
			BeginTransaction();
		}

		public CatalogInfo[] GetCatalogs() {
			return new CatalogInfo[] { new CatalogInfo(Catalog) };
		}

		public SchemaInfo[] GetSchemas(string catalog) {
			return new SchemaInfo[] { new SchemaInfo(Catalog, Schema) };
		}

		/// <summary>
		/// The document's tables matching the name (all for null); views there are none.
		/// </summary>
		public TableInfo[] GetTables(string catalog, string schema, string table, string[] types) {
			List<TableInfo> result = new List<TableInfo>();
			if (types != null && Array.Exists(types, t => PlatformFilter.EqualsIgnoreCase(t, "VIEW")))
				return result.ToArray();
			foreach (JsonDocumentReader.Table t in Tables()) {
				if (table != null && !PlatformFilter.EqualsIgnoreCase(table, t.Name))
					continue;
				Hashtable extra = new Hashtable(StringComparer.OrdinalIgnoreCase);
				extra["jsonpath"] = t.JsonPath;
				extra["parenttablename"] = t.ParentName;
				extra["parenttablepath"] = t.ParentPath;
				result.Add(new TableInfo(Catalog, Schema, t.Name, "TABLE", null, null, false, extra));
			}
			return result.ToArray();
		}

		/// <summary>
		/// The columns of a table; with CacheMetadata they are kept in the session's metadata cache
		/// and read from there until the cache is synchronised.
		/// </summary>
		public ColumnInfo[] GetColumns(string catalog, string schema, string table) {
			JsonDocumentReader.Table t = Find(table);
			// Without CacheMetadata (default false) the columns come straight from the document
			// read at Connect.
			if (!PlatformFilter.ToBoolean(connection.GetConnectionProperty("CacheMetadata"), false))
				return t.Infos;
			MetadataCacheAccess cache = (MetadataCacheAccess)connection.GetMetadataCache(true);
			ColumnInfo[] cached = cache.GetCachedColumns(t.Name);
			if (cached != null)
				return cached;
			// The first request stores the columns; later requests return the stored ones, even
			// after Reset re-reads a changed document, until SyncCache clears them.
			cache.StoreColumns(t.Name, t.Infos);
			return t.Infos;
		}

		public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) {
			List<PrimaryKeyInfo> keys = new List<PrimaryKeyInfo>();
			foreach (ColumnInfo c in Find(table).Infos)
				if (c.GetIsKey())
					keys.Add(new PrimaryKeyInfo(Catalog, Schema, c.GetTableName(), c.GetColumnName(), keys.Count + 1));
			return keys.ToArray();
		}

		public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType) {
			List<ForeignKeyInfo> keys = new List<ForeignKeyInfo>();
			foreach (JsonDocumentReader.Table t in Tables())
				if (t.ParentName != null && (table == null || PlatformFilter.EqualsIgnoreCase(table, t.Name)))
					keys.Add(new ForeignKeyInfo(t.Name, t.ParentName + "_id", t.ParentName, "_id"));
			return keys.ToArray();
		}

		public IndexInfo[] GetIndexes(string catalog, string schema, string table) {
			return new IndexInfo[0];
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string procedure) {
			List<SpInfo> result = new List<SpInfo>();
			foreach (string name in new string[] { "CreateSchema", "SyncCache" })
				if (procedure == null || PlatformFilter.EqualsIgnoreCase(procedure, name))
					result.Add(new SpInfo(Catalog, Schema, name, name == "CreateSchema" ? "Writes a schema file (.rsd) for the table the JSON document at URI holds under JSONPath." : "Clears the metadata cache: CacheType ALL, TABLES, PROCEDURES, TABLECOLUMNS or PROCEDUREPARAMETERS, Name narrows the last two."));
			return result.ToArray();
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) {
			List<SpParameterInfo> result = new List<SpParameterInfo>();
			foreach (SpInfo sp in GetProcedures(catalog, schema, procedure)) {
				string[] inputs = sp.GetProcedureName() == "CreateSchema"
					? new string[] { "TableName", "URI", "JSONPath", "FileName", "FileLocation", "Method", "Data", "ContentType", "JSONFormat", "DataModel", "GenerateSchemaOptions", "BackwardsCompatibilityMode" }
					: new string[] { "CacheType", "Name" };
				// The ordinal keeps counting across procedures when several match, and every input
				// is VARCHAR(2000).
				foreach (string name in inputs)
					result.Add(new SpParameterInfo(result.Count + 1, sp.GetProcedureName(), Catalog, Schema, "VARCHAR", name, 0, (int)DataType.VARCHAR, 2000, 0, 0, true, name == "TableName", null, null, null));
				if (sp.GetProcedureName() == "CreateSchema")
					result.Add(new SpParameterInfo(result.Count + 1, sp.GetProcedureName(), Catalog, Schema, "VARCHAR", "Result", 1, (int)DataType.VARCHAR, 2000, 0, 0, true, false, null, null, null));
			}
			return result.ToArray();
		}

		public IDataStatement CreateStatement(SQLQuery query) {
			return new JsonStatement(query);
		}

		public PreparedResult PrepareQuery(IDataStatement statement) {
			return null;
		}

		/// <summary>
		/// Answers a SELECT with all rows of its table (the SQL engine's SqlDataAccess in front of
		/// this one runs the query on them), and runs the built-in procedures; other statements
		/// are refused, the document being read-only.
		/// </summary>
		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int behavior) {
			SqlParser parser = statement.GetQuery().GetQuery();
			statement.SetQueryParameters(parameters);
			if (parser.IsStoredProcedure())
				return RunProcedure(parser.GetStatement(), parameters ?? new QueryParameterCollection());
			SqlQueryStatement query = parser.GetSelect();
			// Only a SELECT from a table gets this far; INSERT, UPDATE and other statements throw
			// here.
			if (query == null || query.GetTable() == null)
				throw new DataException("JSONConnection", MessageFormatter.Format("The JSON provider is read-only: {0} statements are not supported.", new object[] { parser.GetStatementType() }));
			JsonDocumentReader.Table t = Find(query.GetTable().GetName());
			// SchemaOnly gives the columns with no rows. Otherwise every row of the table is
			// returned, and the engine in front does the filtering.
			return new RowsResultSet(t.Infos, (behavior & (int)CommandBehavior.SchemaOnly) != 0 ? new List<object[]>() : t.Rows);
		}

		/// <summary>
		/// The procedure's inputs are the connection's settings, overridden by the EXEC arguments
		/// and then by the command's parameters.
		/// </summary>
		private IResultSet RunProcedure(SqlStatement call, QueryParameterCollection parameters) {
			string name = call.GetTableName();
			ConnectionParameters inputs = Settings();
			foreach (SqlColumn argument in call.GetColumns()) {
				if (argument.GetColumnName() == null)
					continue;
				SqlValueExpression value = argument.GetValueExpr() as SqlValueExpression;
				// A parameter reference is looked up without its leading '@'. When nothing is
				// bound to it, the expression itself is evaluated.
				QueryParameter bound = value != null && value.IsParameter() ? parameters.Find(value.GetParameterName().TrimStart('@')) : null;
				object v = bound != null ? bound.GetOriginalValue() : argument.GetValueExpr().Evaluate().GetOriginalValue();
				// Values are passed on as invariant-culture text, so 1.5 becomes "1.5" whatever
				// the locale.
				inputs.Set(argument.GetColumnName(), v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
			}
			// Parameters of direction 1, the direction Result is declared with, are skipped. All
			// others are applied after the EXEC arguments, so a parameter wins over an argument of
			// the same name.
			foreach (QueryParameter p in parameters)
				if (p.GetDirection() != 1)
					inputs.Set(p.GetName(), p.GetOriginalValue() == null ? null : Convert.ToString(p.GetOriginalValue(), System.Globalization.CultureInfo.InvariantCulture));
			RequestContext context = new RequestContext(connection, inputs);
			// Procedure names are compared ignoring case.
			if (PlatformFilter.EqualsIgnoreCase(name, "CreateSchema"))
				new JsonSchemaGenerator().GenerateSchema(context);
			else if (PlatformFilter.EqualsIgnoreCase(name, "SyncCache"))
				new CacheSynchronizer().SynchronizeCache(context);
			else
				throw new DataException("JSONConnection", MessageFormatter.Format("The stored procedure '{0}' does not exist.", new object[] { name }));
			return context.GetResult();
		}

		private List<JsonDocumentReader.Table> Tables() {
			if (tables == null)
				throw new DataException("JSONConnection", "The connection is not open.");
			return tables;
		}

		/// <summary>
		/// Matching ignores case and the first match wins. Two paths ending in the same name, such
		/// as "$.a.items" and "$.b.items", both give a table "items", and only the first is
		/// reachable.
		/// </summary>
		private JsonDocumentReader.Table Find(string table) {
			foreach (JsonDocumentReader.Table t in Tables())
				if (PlatformFilter.EqualsIgnoreCase(table, t.Name))
					return t;
			throw new DataException("JSONConnection", MessageFormatter.Format("The table '{0}' does not exist in the JSON document.", new object[] { table }));
		}
	}
}
