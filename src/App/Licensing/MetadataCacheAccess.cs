using System;
using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// The metadata cache of CacheMetadata connections, held in memory for the process and shared
	/// by the sessions of one CacheLocation: the table sys_tablecolumns keeps the columns found for
	/// each table (sys_tables, sys_sps and sys_spparams are the other cache tables a sync may
	/// clear). It answers DROP TABLE and DELETE on its tables, which is how SyncCache clears it.
	/// </summary>
	internal sealed class MetadataCacheAccess : IDataAccess
	{
		private static readonly Dictionary<string, MetadataCacheAccess> caches = new Dictionary<string, MetadataCacheAccess>(StringComparer.OrdinalIgnoreCase);
		private static readonly ColumnInfo[] TableColumns = new ColumnInfo[] {
			new ColumnInfo("TableName", (int)DataType.VARCHAR, 2000),
			new ColumnInfo("ColumnName", (int)DataType.VARCHAR, 2000),
			new ColumnInfo("DataType", (int)DataType.INT, 0),
			new ColumnInfo("IsKey", (int)DataType.BIT, 0),
			new ColumnInfo("xPath", (int)DataType.VARCHAR, 2000)
		};

		private readonly Dictionary<string, List<object[]>> tables = new Dictionary<string, List<object[]>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The cache of a CacheLocation; null when there is none yet and create is not set.
		/// </summary>
		internal static MetadataCacheAccess For(string location, bool create) {
			lock (caches) {
				MetadataCacheAccess cache;
				if (!caches.TryGetValue(location ?? "", out cache) && create)
					caches[location ?? ""] = cache = new MetadataCacheAccess();
				return cache;
			}
		}

		/// <summary>
		/// The cached columns of a table, or null when the cache holds none.
		/// </summary>
		internal ColumnInfo[] GetCachedColumns(string table) {
			lock (tables) {
				List<object[]> rows;
				if (!tables.TryGetValue("sys_tablecolumns", out rows))
					return null;
				List<ColumnInfo> columns = new List<ColumnInfo>();
				foreach (object[] row in rows) {
					if (!PlatformFilter.EqualsIgnoreCase((string)row[0], table))
						continue;
					Hashtable extra = new Hashtable(StringComparer.OrdinalIgnoreCase);
					extra["xPath"] = row[4];
					bool key = (bool)row[3];
					columns.Add(new ColumnInfo(columns.Count, "CData", "JSON", table, (string)row[1], (int)row[2], 0, (int)row[2] == (int)DataType.VARCHAR ? 2000 : 0, 0, 0, false, false, false, !key, true, key, false, null, null, extra));
				}
				return columns.Count == 0 ? null : columns.ToArray();
			}
		}

		internal void StoreColumns(string table, ColumnInfo[] columns) {
			lock (tables) {
				List<object[]> rows;
				if (!tables.TryGetValue("sys_tablecolumns", out rows))
					tables["sys_tablecolumns"] = rows = new List<object[]>();
				if (!tables.ContainsKey("sys_tables"))
					tables["sys_tables"] = new List<object[]>();
				tables["sys_tables"].Add(new object[] { table, null, null, null, null });
				foreach (ColumnInfo c in columns)
					rows.Add(new object[] { table, c.GetColumnName(), c.GetDataType(), c.GetIsKey(), c.GetExtraInfo("xPath") });
			}
		}

		public ColumnInfo[] GetColumns(string catalog, string schema, string table) {
			lock (tables) {
				return tables.ContainsKey(table) ? TableColumns : new ColumnInfo[0];
			}
		}

		public IDataStatement CreateStatement(SQLQuery query) {
			return new JsonStatement(query);
		}

		/// <summary>
		/// DROP TABLE removes a cache table; DELETE removes the rows its WHERE clause matches.
		/// </summary>
		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior) {
			SqlParser parser = statement.GetQuery().GetQuery();
			string table = parser.GetStatement().GetTableName();
			int affected = 0;
			lock (tables) {
				List<object[]> rows;
				if (parser.GetDrop() != null) {
					tables.Remove(table);
				} else if (parser.GetDelete() != null) {
					if (tables.TryGetValue(table, out rows))
						affected = Delete(parser.GetDelete(), rows, commandParameters);
				} else {
					throw new DataException("MetadataCache", MessageFormatter.Format("The metadata cache does not run {0} statements.", new object[] { parser.GetStatementType() }));
				}
			}
			return new RowsResultSet(new ColumnInfo[0], new List<object[]>(), affected);
		}

		/// <summary>
		/// Removes the rows the DELETE's SELECT finds; each row is tagged with its position so the
		/// found rows can be matched back.
		/// </summary>
		private static int Delete(SqlDeleteStatement delete, List<object[]> rows, QueryParameterCollection parameters) {
			SqlSelectStatement select = delete.GetSelect();
			QueryProcessor.BindParameters(delete, parameters);
			QueryProcessor.BindParameters(select, parameters);
			ColumnInfo[] tagged = new ColumnInfo[TableColumns.Length + 1];
			Array.Copy(TableColumns, tagged, TableColumns.Length);
			tagged[TableColumns.Length] = new ColumnInfo("__row", (int)DataType.INT, 0);
			List<object[]> source = new List<object[]>();
			for (int i = 0; i < rows.Count; i++) {
				object[] row = new object[tagged.Length];
				Array.Copy(rows[i], row, TableColumns.Length);
				row[TableColumns.Length] = i;
				source.Add(row);
			}
			RowsResultSet found = QueryProcessor.Execute(select, new RowsResultSet(tagged, source), null);
			HashSet<int> remove = new HashSet<int>();
			while (found.Next())
				remove.Add(Convert.ToInt32(found.GetValue(TableColumns.Length)));
			int index = 0;
			return rows.RemoveAll(row => remove.Contains(index++));
		}

		public IDataAccess GetNext() { return null; }
		public int GetIsolationLevel() { return 0; }
		public bool GetAutoCommit() { return true; }
		public CatalogInfo[] GetCatalogs() { return new CatalogInfo[0]; }
		public SchemaInfo[] GetSchemas(string catalog) { return new SchemaInfo[0]; }
		public TableInfo[] GetTables(string catalog, string schema, string table, string[] types) { return new TableInfo[0]; }
		public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) { return new PrimaryKeyInfo[0]; }
		public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType) { return new ForeignKeyInfo[0]; }
		public IndexInfo[] GetIndexes(string catalog, string schema, string table) { return new IndexInfo[0]; }
		public SpInfo[] GetProcedures(string catalog, string schema, string procedure) { return new SpInfo[0]; }
		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) { return new SpParameterInfo[0]; }
		public PreparedResult PrepareQuery(IDataStatement statement) { return null; }
		public void TestConnection() { }
		public void Connect() { }
		public void Disconnect() { }
		public void Reset() { }
		public void SetAutoCommit(bool commitOption) { }
		public void BeginTransaction() { }
		public void CommitTransaction() { }
		public void RollbackTransaction() { }
		public void SetIsolationLevel(int level) { }
		public void CancelQuery(IDataStatement statement) { }
	}
}
