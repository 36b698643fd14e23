/*
 * Implements IDataAccess by forwarding each call to the next data access in T; GetNext exposes T,
 * so chains can be walked, as ItB.B does. When T is null, the query, metadata and read calls throw
 * IDH with "Feature is not supported", while the setters, transaction and cancel calls quietly do
 * nothing. Connect and TestConnection first run a() and H(Wof.DA), so that work happens even
 * without a next link.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;

namespace rxo220k
{
	internal sealed class aKm : WfH, EvdeFen.Sql.IDataAccess
	{
		/// <summary>
		/// When T is null, reads throw while setters return without effect.
		/// </summary>
		public bool GetAutoCommit()
		{
			if(this.T != null)
			{
				return this.T.GetAutoCommit();
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public void SetAutoCommit(bool autoCommit)
		{
			if(this.T != null)
			{
				this.T.SetAutoCommit(autoCommit);
			}
		}

		public void BeginTransaction()
		{
			if(this.T != null)
			{
				this.T.BeginTransaction();
			}
		}

		public void CommitTransaction()
		{
			if(this.T != null)
			{
				this.T.CommitTransaction();
			}
		}

		public void RollbackTransaction()
		{
			if(this.T != null)
			{
				this.T.RollbackTransaction();
			}
		}

		public EvdeFen.Sql.IDataAccess GetNext()
		{
			return this.T;
		}

		public int GetIsolationLevel()
		{
            if (this.T != null)
            {
                return this.T.GetIsolationLevel();
            }
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}
		public void SetIsolationLevel(int level)
		{
			if(this.T != null)
			{
				this.T.SetIsolationLevel(level);
			}
		}

		public void CancelQuery(IDataStatement statement)
		{
            if (this.T != null)
            {
                this.T.CancelQuery(statement);
            }
		}
		/// <summary>
		/// Holds no state of its own to reset and does not forward to T.
		/// </summary>
		public void Reset()
		{
		}

		public CatalogInfo[] GetCatalogs()
		{
			if(this.T != null)
			{
				return this.T.GetCatalogs();
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public SchemaInfo[] GetSchemas(string catalog)
		{
			if(this.T != null)
			{
				return this.T.GetSchemas(catalog);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public TableInfo[] GetTables(string catalog, string schema, string table, string[] tableTypes)
		{
			if(this.T != null)
			{
				return this.T.GetTables(catalog, schema, table, tableTypes);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public ColumnInfo[] GetColumns(string catalog, string schema, string table, string column)
		{
			if(this.T != null)
			{
				return this.T.GetColumns(catalog, schema, table, column);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table)
		{
			if(this.T != null)
			{
				return this.T.GetPrimaryKeys(catalog, schema, table);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType)
		{
			if(this.T != null)
			{
				return this.T.GetForeignKeys(catalog, schema, table, keyType);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			if(this.T != null)
			{
				return this.T.GetIndexes(catalog, schema, table);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			if(this.T != null)
			{
				return this.T.GetProcedures(catalog, schema, procedure);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			if(this.T != null)
			{
				return this.T.GetProcedureParameters(catalog, schema, procedure);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public IDataStatement CreateStatement(SQLQuery query)
		{
			if(this.T != null)
			{
                return this.T.CreateStatement(query);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public PreparedResult PrepareQuery(IDataStatement statement)
		{
			if(this.T != null)
			{
				return this.T.PrepareQuery(statement);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int options)
		{
			if(this.T != null)
			{
                return this.T.ExecuteQuery(statement, parameters, options);
			}
			throw new IDH("", WPy.u("Feature is not supported.", new Object[0]));
		}

		public void TestConnection()
		{
			// H runs before every attempt, including each retry below.
			this.H(Wof.DA);
			try
			{
				if(this.T != null)
				{
					this.T.TestConnection();
				}
			}
			catch(IDH ex)
			{
				// An IDH that WnC.WZ matches with WSI, while c() is nonzero, sets "oauthexpiresin"
				// to "1" in eqn and runs the whole test again through recursion. Any other IDH is
				// rethrown; other exception types are not caught here.
				if(WnC.WZ(ex, typeof(WSI)) && this.c() != 0)
				{
					this.eqn.c("oauthexpiresin", "1");
					this.TestConnection();
					return;
				}
				throw;
			}
		}

		public void Connect()
		{
			// a() runs before the forward, even when T is null.
			this.a();
			if(this.T != null)
			{
				this.T.Connect();
			}
		}

		public void Disconnect()
		{
            if (this.T != null)
            {
                this.T.Disconnect();
            }
		}
	}
}
