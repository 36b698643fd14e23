using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// ADO.NET base of the JSON connection: holds the connection string, the properties given to
	/// the session, and the session itself; opens and closes the session and answers GetSchema.
	/// </summary>
	public abstract class DataConnectionBase : DbConnection
	{
		public class LogEventArgs : EventArgs
		{
			public readonly int Level;
			public readonly string Message;

			public LogEventArgs(int level, string message) {
				Level = level;
				Message = message;
			}
		}

		public delegate void LogEventHandler(object sender, LogEventArgs args);

		internal string ConnectionStr = "";
		internal ProviderConnection dataConnectionObject;
		internal ConnProps Connection_Props = new ConnProps();
		internal LogEventHandler LogEvent;
		internal System.Data.CData.JSON.SyncTransformEventHandler evSyncTransformSchema;
		internal System.Data.CData.JSON.SyncTransformEventHandler evSyncTransformRow;
		internal object customLoggerRef;

		internal abstract DbConnectionStringBuilder ConnString { get; }

		internal abstract ProviderConnection DataConnection { get; }

		internal abstract void Initialize();

		/// <summary>
		/// Builds the session when there is none, passes the licence gate, then connects the
		/// session to its data.
		/// </summary>
		public override void Open() {
			if (dataConnectionObject == null)
				Initialize();
			string logfile = dataConnectionObject.GetConnectionProperty("Logfile");
			if (LogEvent != null || !PlatformFilter.IsNullOrEmpty(logfile))
				dataConnectionObject.SetLogger(new LogWriterFactory(logfile, RaiseLog));
			System.Data.CData.JSON.JSONConnection json = this as System.Data.CData.JSON.JSONConnection;
			if (json != null)
				json.ValidateLicense();
			dataConnectionObject.Open();
			if (PlatformFilter.ToBoolean(dataConnectionObject.GetConnectionProperty("UseConnectionPooling"), false))
				ConnectionPoolManager.Instance().Put(ConnectionStr, ConnString);
		}

		public override void Close() {
			if (dataConnectionObject != null)
				dataConnectionObject.Close();
		}

		protected override void Dispose(bool disposing) {
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		/// <summary>
		/// With no arguments, the Tables collection is returned rather than the MetaDataCollections
		/// list.
		/// </summary>
		public override DataTable GetSchema() {
			return GetSchema(SchemaCollections.Tables);
		}

		public override DataTable GetSchema(string collection) {
			return GetSchema(collection, null);
		}

		/// <summary>
		/// DbException passes through unchanged and other failures are translated. Null restrictions
		/// are passed on as they are.
		/// </summary>
		public override DataTable GetSchema(string collection, string[] restrictions) {
			try {
				return GetSchemaTable(collection, restrictions);
			} catch (DbException) {
				throw;
			} catch (Exception ex) {
				throw ExceptionTranslator.Translate(ex);
			}
		}

		private void RaiseLog(int level, string message) {
			LogEventHandler handler = LogEvent;
			if (handler != null)
				handler(this, new LogEventArgs(level, message));
		}

		internal void AssertClosed() {
			if (State == ConnectionState.Open)
				throw new InvalidOperationException(MessageFormatter.Format("The connection string cannot be changed while the connection is open.", new object[0]));
		}

		internal ProviderConnection GetProviderConnection() {
			return dataConnectionObject;
		}

		internal StatementFactory GetProviderFactory() {
			return DataConnection.GetFactory();
		}

		internal CommandBase CreateStatement(int commandType, string commandText) {
			return GetProviderFactory().CreateStatement(DataConnection, commandType, commandText);
		}

		/// <summary>
		/// What the last statement reported (rows affected, query), or an empty table.
		/// </summary>
		internal Hashtable GetResultTable() {
			return dataConnectionObject == null ? new Hashtable() : (Hashtable)dataConnectionObject.LastResult.Clone();
		}

		/// <summary>
		/// Opens the data behind the connection once, as Open does, and closes it again unless the
		/// connection was already open.
		/// </summary>
		internal void TestConnectionInternal() {
			bool wasOpen = State == ConnectionState.Open;
			Open();
			if (!wasOpen)
				Close();
		}

		/// <summary>
		/// Applies each setting of the configuration to the connection properties and the session,
		/// and returns the settings applied.
		/// </summary>
		internal string ConfigInternal(ConfigParser config) {
			ConnectionStringWriter applied = new ConnectionStringWriter();
			foreach (LicenseKeyEntry entry in config.Entries) {
				Connection_Props.put(PlatformFilter.Capitalize(entry.Key), entry.Value);
				if (dataConnectionObject != null)
					dataConnectionObject.SetConnectionProperty(PlatformFilter.Capitalize(entry.Key), entry.Value);
				applied.Append(entry.Key, entry.Value);
			}
			return applied.Build();
		}

		/// <summary>
		/// The schema collections: MetaDataCollections, Tables, Views, Columns, Procedures and
		/// ProcedureParameters, read from the session's data access.
		/// </summary>
		internal DataTable GetSchemaTable(string collection, string[] restrictions) {
			if (State != ConnectionState.Open)
				Open();
			IDataAccess da = dataConnectionObject.getDataAccess();
			string[] r = restrictions ?? new string[0];
			Func<int, string> at = i => i < r.Length && !PlatformFilter.IsNullOrEmpty(r[i]) ? r[i] : null;
			DataTable t = new DataTable(collection);
			if (PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.MetaDataCollections)) {
				AddColumns(t, "CollectionName", typeof(string), "NumberOfRestrictions", typeof(int));
				foreach (object[] row in new object[][] { new object[] { SchemaCollections.Tables, 4 }, new object[] { SchemaCollections.Views, 3 }, new object[] { SchemaCollections.Columns, 4 }, new object[] { SchemaCollections.Procedures, 3 }, new object[] { SchemaCollections.PROCEDURE_PARAMETERS, 4 } })
					t.Rows.Add(row);
			} else if (PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.Tables) || PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.Views)) {
				bool views = PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.Views);
				AddColumns(t, "TABLE_CATALOG", typeof(string), "TABLE_SCHEMA", typeof(string), "TABLE_NAME", typeof(string), "TABLE_TYPE", typeof(string), "DESCRIPTION", typeof(string));
				foreach (TableInfo ti in da.GetTables(at(0), at(1), at(2), new string[] { views ? "VIEW" : (at(3) ?? "TABLE") }))
					t.Rows.Add(ti.GetCatalogName(), ti.GetSchemaName(), ti.GetTableName(), ti.GetTableType(), ti.GetDescription());
			} else if (PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.Columns)) {
				AddColumns(t, "TABLE_CATALOG", typeof(string), "TABLE_SCHEMA", typeof(string), "TABLE_NAME", typeof(string), "COLUMN_NAME", typeof(string), "DATA_TYPE", typeof(string), "PROVIDER_TYPE", typeof(Type), "ORDINAL_POSITION", typeof(int), "IS_NULLABLE", typeof(string), "IS_KEY", typeof(bool), "DESCRIPTION", typeof(string));
				foreach (TableInfo ti in da.GetTables(at(0), at(1), at(2), null)) {
					int ordinal = 0;
					foreach (ColumnInfo ci in da.GetColumns(ti.GetCatalogName(), ti.GetSchemaName(), ti.GetTableName())) {
						ordinal++;
						if (at(3) != null && !PlatformFilter.EqualsIgnoreCase(at(3), ci.GetColumnName()))
							continue;
						t.Rows.Add(ti.GetCatalogName(), ti.GetSchemaName(), ti.GetTableName(), ci.GetColumnName(), ci.GetDataTypeName(), SchemaInspector.ToClrType(ci.GetDataType()), ordinal, ci.GetIsNullable() ? "YES" : "NO", ci.GetIsKey(), ci.GetDescription());
					}
				}
			} else if (PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.Procedures)) {
				AddColumns(t, "SPECIFIC_CATALOG", typeof(string), "SPECIFIC_SCHEMA", typeof(string), "SPECIFIC_NAME", typeof(string), "ROUTINE_TYPE", typeof(string), "DESCRIPTION", typeof(string));
				foreach (SpInfo sp in da.GetProcedures(at(0), at(1), at(2)))
					t.Rows.Add(sp.GetCatalogName(), sp.GetSchemaName(), sp.GetProcedureName(), "PROCEDURE", sp.GetDescription());
			} else if (PlatformFilter.EqualsIgnoreCase(collection, SchemaCollections.PROCEDURE_PARAMETERS)) {
				// A single restriction is the procedure name, as the command's parameter derivation passes it.
				string procedure = r.Length == 1 ? at(0) : at(2);
				AddColumns(t, "SPECIFIC_CATALOG", typeof(string), "SPECIFIC_SCHEMA", typeof(string), "SPECIFIC_NAME", typeof(string), "PARAMETER_NAME", typeof(string), "PARAMETER_MODE", typeof(string), "DATA_TYPE", typeof(string), "PROVIDER_TYPE", typeof(Type), "ORDINAL_POSITION", typeof(int), "IS_NULLABLE", typeof(string), "DESCRIPTION", typeof(string));
				foreach (SpParameterInfo p in da.GetProcedureParameters(r.Length == 1 ? null : at(0), r.Length == 1 ? null : at(1), procedure)) {
					if (r.Length > 3 && at(3) != null && !PlatformFilter.EqualsIgnoreCase(at(3), p.GetParameterName()))
						continue;
					t.Rows.Add(p.GetCatalogName(), p.GetSchemaName(), p.GetProcedureName(), p.GetParameterName(), p.GetParamType() == 1 ? "OUT" : p.GetParamType() == 2 ? "INOUT" : "IN", ((DataType)p.GetDataType()).ToString(), SchemaInspector.ToClrType(p.GetDataType()), p.GetOrdinal(), p.GetIsNullable() ? "YES" : "NO", p.GetDescription());
				}
			} else {
				throw ExceptionTranslator.Translate(500, MessageFormatter.Format("The requested schema collection '{0}' is not supported.", new object[] { collection }));
			}
			return t;
		}

		private static void AddColumns(DataTable t, params object[] nameTypePairs) {
			for (int i = 0; i < nameTypePairs.Length; i += 2)
				t.Columns.Add((string)nameTypePairs[i], (Type)nameTypePairs[i + 1]);
		}
	}
}
