/*
 * Forwards every IDataAccess call to innerAccess, optionally through a DelegateInvoker. When
 * invoker is set, each method binds the matching innerAccess method to a private delegate type and
 * passes it, with its arguments as an object array, to invoker.Invoke. The object result is then
 * cast back to the method's return type. When invoker is null, the inner method is called
 * directly. Subclasses install the invoker in Initialize and may override the virtual connection
 * and transaction methods to take their own path.
 */
using EvdeFen.Sql;

namespace App.Licensing
{
	internal abstract class DataAccessWrapper : IDataAccess
	{
		/// <summary>
		/// One delegate type per wrapped method gives each method group a concrete type to bind to.
		/// It also keeps the inner method's name available through Delegate.Method.Name, which
		/// ClusterDataAccess.ClusterInvoker compares against.
		/// </summary>
		private delegate int GetIsolationLevelDelegate();

		private delegate bool GetAutoCommitDelegate();

		private delegate void ResetDelegate();

		private delegate void CommitTransactionDelegate();

		private delegate void BeginTransactionDelegate();

		private delegate void SetIsolationLevelDelegate(int level);

		private delegate void RollbackTransactionDelegate();

		private delegate void CancelQueryDelegate(IDataStatement statement);

		private delegate CatalogInfo[] GetCatalogsDelegate();

		private delegate SchemaInfo[] GetSchemasDelegate(string catalog);

		private delegate TableInfo[] GetTablesDelegate(string catalog, string schema, string table, string[] types);

		private delegate ColumnInfo[] GetColumnsDelegate(string catalog, string schema, string table);

		private delegate PrimaryKeyInfo[] GetPrimaryKeysDelegate(string catalog, string schema, string table);

		private delegate ForeignKeyInfo[] GetForeignKeysDelegate(string catalog, string schema, string table, int keyType);

		private delegate IndexInfo[] GetIndexesDelegate(string catalog, string schema, string table);

		private delegate SpParameterInfo[] GetProcedureParametersDelegate(string catalog, string schema, string procedure);

		private delegate SpInfo[] GetProceduresDelegate(string catalog, string schema, string procedure);

		private delegate IDataStatement CreateStatementDelegate(SQLQuery query);

		private delegate PreparedResult PrepareQueryDelegate(IDataStatement statement);

		private delegate IResultSet ExecuteQueryDelegate(IDataStatement statement, QueryParameterCollection commandParameters, int behavior);

		private delegate void TestConnectionDelegate();

		private delegate void ConnectDelegate();

		private delegate void SetAutoCommitDelegate(bool commitOption);

		/// <summary>
		/// The wrapped access every call is forwarded to; GetNext returns it.
		/// </summary>
		protected internal IDataAccess innerAccess;

		/// <summary>
		/// Not read in this class; ClusterDataAccess takes its logger from it.
		/// </summary>
		protected internal IDataConnection dataConnection;

		/// <summary>
		/// Null until a subclass's Initialize assigns it; while null, every call goes straight to
		/// innerAccess.
		/// </summary>
		protected DelegateInvoker invoker;

		public abstract void Initialize();

		public IDataAccess GetNext()
		{
			return innerAccess;
		}

		public int GetIsolationLevel()
		{
			if (invoker != null)
			{
				// The delegate is bound to the innerAccess instance current at the time of the
				// call. The int comes back boxed from Invoke and is unboxed by the cast.
				GetIsolationLevelDelegate method = innerAccess.GetIsolationLevel;
				return (int)invoker.Invoke(method);
			}
			return innerAccess.GetIsolationLevel();
		}

		public bool GetAutoCommit()
		{
			if (invoker != null)
			{
				GetAutoCommitDelegate method = innerAccess.GetAutoCommit;
				return (bool)invoker.Invoke(method);
			}
			return innerAccess.GetAutoCommit();
		}

		public CatalogInfo[] GetCatalogs()
		{
			if (invoker != null)
			{
				GetCatalogsDelegate method = innerAccess.GetCatalogs;
				return (CatalogInfo[])invoker.Invoke(method);
			}
			return innerAccess.GetCatalogs();
		}

		public SchemaInfo[] GetSchemas(string catalog)
		{
			if (invoker != null)
			{
				GetSchemasDelegate method = innerAccess.GetSchemas;
				// Arguments go into the params array in declared order, so the invoker sees
				// catalog as p[0].
				return (SchemaInfo[])invoker.Invoke(method, catalog);
			}
			return innerAccess.GetSchemas(catalog);
		}

		public TableInfo[] GetTables(string catalog, string schema, string tableName, string[] tableTypes)
		{
			if (invoker != null)
			{
				GetTablesDelegate method = innerAccess.GetTables;
				return (TableInfo[])invoker.Invoke(method, catalog, schema, tableName, tableTypes);
			}
			return innerAccess.GetTables(catalog, schema, tableName, tableTypes);
		}

		public ColumnInfo[] GetColumns(string catalog, string schema, string tableName)
		{
			if (invoker != null)
			{
				GetColumnsDelegate method = innerAccess.GetColumns;
				return (ColumnInfo[])invoker.Invoke(method, catalog, schema, tableName);
			}
			return innerAccess.GetColumns(catalog, schema, tableName);
		}

		public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string tableName)
		{
			if (invoker != null)
			{
				GetPrimaryKeysDelegate method = innerAccess.GetPrimaryKeys;
				return (PrimaryKeyInfo[])invoker.Invoke(method, catalog, schema, tableName);
			}
			return innerAccess.GetPrimaryKeys(catalog, schema, tableName);
		}

		public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string tableName, int type)
		{
			if (invoker != null)
			{
				GetForeignKeysDelegate method = innerAccess.GetForeignKeys;
				return (ForeignKeyInfo[])invoker.Invoke(method, catalog, schema, tableName, type);
			}
			return innerAccess.GetForeignKeys(catalog, schema, tableName, type);
		}

		public IndexInfo[] GetIndexes(string catalog, string schema, string tableName)
		{
			if (invoker != null)
			{
				GetIndexesDelegate method = innerAccess.GetIndexes;
				return (IndexInfo[])invoker.Invoke(method, catalog, schema, tableName);
			}
			return innerAccess.GetIndexes(catalog, schema, tableName);
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string spName)
		{
			if (invoker != null)
			{
				GetProcedureParametersDelegate method = innerAccess.GetProcedureParameters;
				return (SpParameterInfo[])invoker.Invoke(method, catalog, schema, spName);
			}
			return innerAccess.GetProcedureParameters(catalog, schema, spName);
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string spName)
		{
			if (invoker != null)
			{
				GetProceduresDelegate method = innerAccess.GetProcedures;
				return (SpInfo[])invoker.Invoke(method, catalog, schema, spName);
			}
			return innerAccess.GetProcedures(catalog, schema, spName);
		}

		public IDataStatement CreateStatement(SQLQuery query)
		{
			if (invoker != null)
			{
				CreateStatementDelegate method = innerAccess.CreateStatement;
				// With ClusterDataAccess, a retried call returns the value from its last,
				// successful attempt.
				return (IDataStatement)invoker.Invoke(method, query);
			}
			return innerAccess.CreateStatement(query);
		}

		public PreparedResult PrepareQuery(IDataStatement stmt)
		{
			if (invoker != null)
			{
				PrepareQueryDelegate method = innerAccess.PrepareQuery;
				return (PreparedResult)invoker.Invoke(method, stmt);
			}
			return innerAccess.PrepareQuery(stmt);
		}

		public IResultSet ExecuteQuery(IDataStatement stmt, QueryParameterCollection parameters, int maxRows)
		{
			if (invoker != null)
			{
				ExecuteQueryDelegate method = innerAccess.ExecuteQuery;
				// stmt becomes p[0] of the array built here, and maxRows is boxed as an int.
				// ClusterDataAccess.ClusterInvoker may replace that element with a recreated
				// statement before retrying.
				return (IResultSet)invoker.Invoke(method, stmt, parameters, maxRows);
			}
			return innerAccess.ExecuteQuery(stmt, parameters, maxRows);
		}

		/// <summary>
		/// Virtual, like Connect, Reset and the transaction methods, so a subclass can replace the
		/// invoker path with its own handling.
		/// </summary>
		public virtual void TestConnection()
		{
			if (invoker != null)
			{
				TestConnectionDelegate method = innerAccess.TestConnection;
				invoker.Invoke(method);
			}
			else
			{
				innerAccess.TestConnection();
			}
		}

		public virtual void Connect()
		{
			if (invoker != null)
			{
				ConnectDelegate method = innerAccess.Connect;
				invoker.Invoke(method);
			}
			else
			{
				innerAccess.Connect();
			}
		}

		public virtual void Disconnect()
		{
			// Called directly even when an invoker is set.
			innerAccess.Disconnect();
		}

		public virtual void Reset()
		{
			if (invoker != null)
			{
				ResetDelegate method = innerAccess.Reset;
				invoker.Invoke(method);
			}
			else
			{
				innerAccess.Reset();
			}
		}

		/// <summary>
		/// Not virtual: SetAutoCommit, SetIsolationLevel and CancelQuery always take the invoker
		/// path when one is set.
		/// </summary>
		public void SetAutoCommit(bool autoCommit)
		{
			if (invoker != null)
			{
				SetAutoCommitDelegate method = innerAccess.SetAutoCommit;
				invoker.Invoke(method, autoCommit);
			}
			else
			{
				innerAccess.SetAutoCommit(autoCommit);
			}
		}

		public virtual void BeginTransaction()
		{
			if (invoker != null)
			{
				BeginTransactionDelegate method = innerAccess.BeginTransaction;
				invoker.Invoke(method);
			}
			else
			{
				innerAccess.BeginTransaction();
			}
		}

		public virtual void CommitTransaction()
		{
			if (invoker != null)
			{
				CommitTransactionDelegate method = innerAccess.CommitTransaction;
				invoker.Invoke(method);
			}
			else
			{
				innerAccess.CommitTransaction();
			}
		}

		public virtual void RollbackTransaction()
		{
			if (invoker != null)
			{
				RollbackTransactionDelegate method = innerAccess.RollbackTransaction;
				invoker.Invoke(method);
			}
			else
			{
				innerAccess.RollbackTransaction();
			}
		}

		public void SetIsolationLevel(int level)
		{
			if (invoker != null)
			{
				SetIsolationLevelDelegate method = innerAccess.SetIsolationLevel;
				invoker.Invoke(method, level);
			}
			else
			{
				innerAccess.SetIsolationLevel(level);
			}
		}

		public void CancelQuery(IDataStatement dataStatement)
		{
			if (invoker != null)
			{
				CancelQueryDelegate method = innerAccess.CancelQuery;
				invoker.Invoke(method, dataStatement);
			}
			else
			{
				innerAccess.CancelQuery(dataStatement);
			}
		}
	}
}
