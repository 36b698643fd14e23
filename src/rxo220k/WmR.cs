/*
 * Wraps inner and adds one failover retry to nearly every call. When cluster is null the call goes
 * straight to inner. Otherwise a caught exception is passed to cluster.S together with inner. A
 * false result rethrows it; a true result disconnects inner, reconnects it and repeats the call
 * once, so a second failure propagates unhandled. PrepareQuery and ExecuteQuery also close the
 * statement and build a new one from its query before the repeat, because the old statement
 * belonged to the dropped connection. Disconnect and ChangeCatalog never retry.
 */
using IDataAccess = EvdeFen.Sql.IDataAccess;
using IRelationalDataAccess = EvdeFen.Sql.IRelationalDataAccess;

namespace rxo220k
{
	internal class WmR : IDataAccess, IRelationalDataAccess
	{
		private IDataAccess inner;
		/// <summary>
		/// When null, every method except CreateStatement, Disconnect and ChangeCatalog calls inner
		/// directly, with no try.
		/// </summary>
		private WEz cluster;

		/// <summary>
		/// Returns the wrapped object unchanged.
		/// </summary>
		public EvdeFen.Sql.IDataAccess GetNext()
		{
			return this.inner;
		}

		public int GetIsolationLevel()
		{
			if (this.cluster == null)
			{
				return this.inner.GetIsolationLevel();
			}
			try
			{
				return this.inner.GetIsolationLevel();
			}
			catch (global::System.Exception exception)
			{
				// S receives inner so that SwitchServer can run TestConnection on it while it
				// tries servers. Disconnect and Connect then run on inner before this value is
				// read again.
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetIsolationLevel();
				}
				throw exception;
			}
		}

		public bool GetAutoCommit()
		{
			if (this.cluster == null)
			{
				return this.inner.GetAutoCommit();
			}
			try
			{
				return this.inner.GetAutoCommit();
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetAutoCommit();
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.CatalogInfo[] GetCatalogs()
		{
			if (this.cluster == null)
			{
				return this.inner.GetCatalogs();
			}
			try
			{
				return this.inner.GetCatalogs();
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetCatalogs();
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.SchemaInfo[] GetSchemas(string text)
		{
			if (this.cluster == null)
			{
				return this.inner.GetSchemas(text);
			}
			try
			{
				return this.inner.GetSchemas(text);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetSchemas(text);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.TableInfo[] GetTables(string text, string text2, string text3, string[] array)
		{
			if (this.cluster == null)
			{
				return this.inner.GetTables(text, text2, text3, array);
			}
			try
			{
				// The same four arguments, including the array, go unchanged to both the first
				// attempt and the retry.
				return this.inner.GetTables(text, text2, text3, array);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetTables(text, text2, text3, array);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.ColumnInfo[] GetColumns(string text, string text2, string text3, string text4)
		{
			if (this.cluster == null)
			{
				return this.inner.GetColumns(text, text2, text3, text4);
			}
			try
			{
				return this.inner.GetColumns(text, text2, text3, text4);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetColumns(text, text2, text3, text4);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.IndexInfo[] GetIndexes(string text, string text2, string text3)
		{
			if (this.cluster == null)
			{
				return this.inner.GetIndexes(text, text2, text3);
			}
			try
			{
				return this.inner.GetIndexes(text, text2, text3);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetIndexes(text, text2, text3);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.SpInfo[] GetProcedures(string text, string text2, string text3)
		{
			if (this.cluster == null)
			{
				return this.inner.GetProcedures(text, text2, text3);
			}
			try
			{
				return this.inner.GetProcedures(text, text2, text3);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetProcedures(text, text2, text3);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string text, string text2, string text3)
		{
			if (this.cluster == null)
			{
				return this.inner.GetProcedureParameters(text, text2, text3);
			}
			try
			{
				return this.inner.GetProcedureParameters(text, text2, text3);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetProcedureParameters(text, text2, text3);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.IDataStatement CreateStatement(EvdeFen.Sql.SQLQuery sQLQuery)
		{
			// This is the only method that checks inner for null, returning null instead of
			// calling it.
			if (this.inner == null)
			{
				return null;
			}
			try
			{
				return this.inner.CreateStatement(sQLQuery);
			}
			catch (global::System.Exception exception)
			{
				// The cluster null check is done here rather than up front, so without a cluster
				// the exception is simply rethrown.
				if (this.cluster != null && this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.CreateStatement(sQLQuery);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.PreparedResult PrepareQuery(EvdeFen.Sql.IDataStatement iDataStatement)
		{
			if (this.cluster == null)
			{
				return this.inner.PrepareQuery(iDataStatement);
			}
			try
			{
				return this.inner.PrepareQuery(iDataStatement);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// The replacement goes through this wrapper's CreateStatement, so creating it
					// can itself fail over once more. The new statement is built from the query of
					// the closed one.
					iDataStatement.Close();
					iDataStatement = this.CreateStatement(iDataStatement.GetQuery());
					return this.inner.PrepareQuery(iDataStatement);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.IDataStatement iDataStatement, EvdeFen.Sql.QueryParameterCollection queryParameterCollection, int unused)
		{
			if (this.cluster == null)
			{
				return this.inner.ExecuteQuery(iDataStatement, queryParameterCollection, unused);
			}
			try
			{
				return this.inner.ExecuteQuery(iDataStatement, queryParameterCollection, unused);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// As in PrepareQuery, the statement and the same parameter collection are
					// reused for the single repeated execution.
					iDataStatement.Close();
					iDataStatement = this.CreateStatement(iDataStatement.GetQuery());
					return this.inner.ExecuteQuery(iDataStatement, queryParameterCollection, unused);
				}
				throw exception;
			}
		}

		public void TestConnection()
		{
			if (this.cluster == null)
			{
				this.inner.TestConnection();
				return;
			}
			try
			{
				this.inner.TestConnection();
			}
			catch (global::System.Exception exception)
			{
				// The retry calls Disconnect and then TestConnection without Connect, so it relies
				// on inner's TestConnection to open the link it needs.
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.TestConnection();
					return;
				}
				throw exception;
			}
		}

		public void Connect()
		{
			if (this.cluster == null)
			{
				this.inner.Connect();
				return;
			}
			try
			{
				this.inner.Connect();
			}
			catch (global::System.Exception exception)
			{
				// After S returns true, the failed Connect is followed by Disconnect and a second
				// Connect; an exception from that second Connect propagates.
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return;
				}
				throw exception;
			}
		}

		public void Disconnect()
		{
			// No failover here; a null inner makes this a no-op.
			if (this.inner != null)
			{
				this.inner.Disconnect();
			}
		}

		public void Reset()
		{
			if (this.cluster == null)
			{
				return;
			}
			try
			{
				// The repeat runs Reset on inner after Disconnect, with no Connect in between.
				if (this.inner != null)
				{
					this.inner.Reset();
				}
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Reset();
					return;
				}
				throw exception;
			}
		}

		public void SetAutoCommit(bool autoCommit)
		{
			if (this.cluster == null)
			{
				this.inner.SetAutoCommit(autoCommit);
				return;
			}
			try
			{
				this.inner.SetAutoCommit(autoCommit);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// The setting is applied again after the reconnect because the new connection
					// does not carry the value from the failed attempt.
					this.inner.SetAutoCommit(autoCommit);
					return;
				}
				throw exception;
			}
		}

		public void BeginTransaction()
		{
			if (this.cluster == null)
			{
				this.inner.BeginTransaction();
				return;
			}
			try
			{
				this.inner.BeginTransaction();
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// Only the begin call is repeated; no transaction state is kept in this class.
					this.inner.BeginTransaction();
					return;
				}
				throw exception;
			}
		}

		public void CommitTransaction()
		{
			if (this.cluster == null)
			{
				this.inner.CommitTransaction();
				return;
			}
			try
			{
				this.inner.CommitTransaction();
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// The commit is reissued on the fresh connection after the reconnect.
					this.inner.CommitTransaction();
					return;
				}
				throw exception;
			}
		}

		public void RollbackTransaction()
		{
			if (this.cluster == null)
			{
				this.inner.RollbackTransaction();
				return;
			}
			try
			{
				this.inner.RollbackTransaction();
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					this.inner.RollbackTransaction();
					return;
				}
				throw exception;
			}
		}

		public void SetIsolationLevel(int isolationLevel)
		{
			if (this.cluster == null)
			{
				this.inner.SetIsolationLevel(isolationLevel);
				return;
			}
			try
			{
				this.inner.SetIsolationLevel(isolationLevel);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					this.inner.SetIsolationLevel(isolationLevel);
					return;
				}
				throw exception;
			}
		}

		public void CancelQuery(EvdeFen.Sql.IDataStatement iDataStatement)
		{
			if (this.cluster == null)
			{
				this.inner.CancelQuery(iDataStatement);
				return;
			}
			try
			{
				this.inner.CancelQuery(iDataStatement);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// The same statement object is passed to the repeated cancel, unlike
					// PrepareQuery and ExecuteQuery, which rebuild it.
					this.inner.CancelQuery(iDataStatement);
					return;
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.IResultSet GetRelationalCatalogs(string userId)
		{
			if (this.cluster == null)
			{
				if (this.inner is IRelationalDataAccess)
				{
					return ((IRelationalDataAccess)this.inner).GetRelationalCatalogs(userId);
				}
				return null;
			}
			try
			{
				// When inner does not implement IRelationalDataAccess, no call is made and control
				// reaches the final return null.
				if (this.inner is IRelationalDataAccess)
				{
					return ((IRelationalDataAccess)this.inner).GetRelationalCatalogs(userId);
				}
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					// The type check is repeated after the reconnect; a false result also ends in
					// null.
					if (this.inner is IRelationalDataAccess)
					{
						return ((IRelationalDataAccess)this.inner).GetRelationalCatalogs(userId);
					}
				}
				else
				{
					throw exception;
				}
			}
			return null;
		}

		public EvdeFen.Sql.IResultSet GetRelationalUsers(string userId)
		{
			if (this.cluster == null)
			{
				if (this.inner is IRelationalDataAccess)
				{
					return ((IRelationalDataAccess)this.inner).GetRelationalUsers(userId);
				}
				return null;
			}
			try
			{
				if (this.inner is IRelationalDataAccess)
				{
					return ((IRelationalDataAccess)this.inner).GetRelationalUsers(userId);
				}
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					if (this.inner is IRelationalDataAccess)
					{
						return ((IRelationalDataAccess)this.inner).GetRelationalUsers(userId);
					}
				}
				else
				{
					throw exception;
				}
			}
			return null;
		}

		public void ChangeCatalog(string catalogName)
		{
			// Runs only when inner implements IRelationalDataAccess, and has no failover around
			// it.
			if (this.inner is IRelationalDataAccess)
			{
				((IRelationalDataAccess)this.inner).ChangeCatalog(catalogName);
			}
		}

		public EvdeFen.Sql.PrimaryKeyInfo[] GetPrimaryKeys(string catalogName, string schemaName, string tableName)
		{
			if (this.cluster == null)
			{
				return this.inner.GetPrimaryKeys(catalogName, schemaName, tableName);
			}
			try
			{
				return this.inner.GetPrimaryKeys(catalogName, schemaName, tableName);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetPrimaryKeys(catalogName, schemaName, tableName);
				}
				throw exception;
			}
		}

		public EvdeFen.Sql.ForeignKeyInfo[] GetForeignKeys(string catalogName, string schemaName, string tableName, int foreignKeyType)
		{
			if (this.cluster == null)
			{
				return this.inner.GetForeignKeys(catalogName, schemaName, tableName, foreignKeyType);
			}
			try
			{
				// The foreignKeyType value is passed through unchanged on both attempts.
				return this.inner.GetForeignKeys(catalogName, schemaName, tableName, foreignKeyType);
			}
			catch (global::System.Exception exception)
			{
				if (this.cluster.S(exception, this.inner))
				{
					this.inner.Disconnect();
					this.inner.Connect();
					return this.inner.GetForeignKeys(catalogName, schemaName, tableName, foreignKeyType);
				}
				throw exception;
			}
		}
	}
}
