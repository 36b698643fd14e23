using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// Base of data accesses that stand in front of another one: every member passes to the next
	/// data access, so a subclass overrides only what it changes. _connObj is the connection.
	/// </summary>
	public class ProxyIDataAccess : IDataAccess, ISupportConnection, IWarningsSupport{
		protected IDataConnection _connObj;
		protected IDataAccess _next;

		/// <summary>
		/// next must not be null: every member that passes on calls it without a check.
		/// </summary>
		public ProxyIDataAccess(IDataConnection connection, IDataAccess next){
			_connObj = connection;
			_next = next;
		}

		public virtual IDataAccess GetNext(){ return _next; }
		public virtual int GetIsolationLevel(){ return _next.GetIsolationLevel(); }
		public virtual bool GetAutoCommit(){ return _next.GetAutoCommit(); }
		public virtual CatalogInfo[] GetCatalogs(){ return _next.GetCatalogs(); }
		public virtual SchemaInfo[] GetSchemas(string catalog){ return _next.GetSchemas(catalog); }
		public virtual TableInfo[] GetTables(string catalog, string schema, string table, string[] types){ return _next.GetTables(catalog, schema, table, types); }
		public virtual ColumnInfo[] GetColumns(string catalog, string schema, string table){ return _next.GetColumns(catalog, schema, table); }

		/// <summary>
		/// The columns of a table, only the one named column when column is given.
		/// </summary>
		public virtual ColumnInfo[] GetColumns(string catalog, string schema, string table, string column){
			// This calls this object's own virtual three-argument GetColumns rather than _next
			// directly, so a subclass override of that overload also shapes this one.
			ColumnInfo[] columns = GetColumns(catalog, schema, table);
			// A null or empty column name gives every column, and a null result from the source
			// passes through unchanged.
			if (string.IsNullOrEmpty(column) || columns == null) {
				return columns;
			}
			// Names match ignoring case. A name that no column has gives an empty array, not null.
			return Array.FindAll(columns, c => string.Equals(c.GetColumnName(), column, StringComparison.OrdinalIgnoreCase));
		}

		public virtual PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table){ return _next.GetPrimaryKeys(catalog, schema, table); }
		public virtual ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType){ return _next.GetForeignKeys(catalog, schema, table, keyType); }
		public virtual IndexInfo[] GetIndexes(string catalog, string schema, string table){ return _next.GetIndexes(catalog, schema, table); }
		public virtual SpInfo[] GetProcedures(string catalog, string schema, string procedure){ return _next.GetProcedures(catalog, schema, procedure); }
		public virtual SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure){ return _next.GetProcedureParameters(catalog, schema, procedure); }
		public virtual IDataStatement CreateStatement(SQLQuery query){ return _next.CreateStatement(query); }
		public virtual PreparedResult PrepareQuery(IDataStatement statement){ return _next.PrepareQuery(statement); }

		public virtual IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior){
			return _next.ExecuteQuery(statement, commandParameters, behavior);
		}

		public virtual void TestConnection(){ _next.TestConnection(); }
		public virtual void Connect(){ _next.Connect(); }
		public virtual void Disconnect(){ _next.Disconnect(); }

		/// <summary>
		/// Disconnects the next data access.
		/// </summary>
		public virtual void Close(){ Disconnect(); }

		public virtual void Reset(){ _next.Reset(); }
		public virtual void SetAutoCommit(bool commitOption){ _next.SetAutoCommit(commitOption); }
		public virtual void BeginTransaction(){ _next.BeginTransaction(); }
		public virtual void CommitTransaction(){ _next.CommitTransaction(); }
		public virtual void RollbackTransaction(){ _next.RollbackTransaction(); }
		public virtual void SetIsolationLevel(int level){ _next.SetIsolationLevel(level); }
		public virtual void CancelQuery(IDataStatement statement){ _next.CancelQuery(statement); }

		/// <summary>
		/// This changes only this object's connection; the next data access keeps whatever it has.
		/// </summary>
		public virtual void SetConnection(IDataConnection conn){ _connObj = conn; }
		public virtual IDataConnection GetConnection(){ return _connObj; }

		public virtual List<SQLWarning> GetWarnings(){
			// A next that does not support warnings gives a new empty list each time, and
			// ClearWarnings then does nothing.
			IWarningsSupport next = _next as IWarningsSupport;
			return next == null ? new List<SQLWarning>() : next.GetWarnings();
		}

		public virtual void ClearWarnings(){
			IWarningsSupport next = _next as IWarningsSupport;
			if (next != null) {
				next.ClearWarnings();
			}
		}
	}
}
