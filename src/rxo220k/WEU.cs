/*
 * Drops or empties cached metadata tables, chosen by the "CacheType" option. FI reads that option
 * and a "connection" object from its argument and gets a data access through CR(false). It then
 * compares the option against "ALL", "TABLES", "PROCEDURES", "TABLECOLUMNS" and
 * "PROCEDUREPARAMETERS" using WnC.Ep. Each case either drops whole cache tables or deletes only
 * the rows for one "Name". Both helpers first check that the table exists, and they report success
 * or failure through the connection's logger instead of throwing, so one failed table does not
 * stop the others.
 */
using System;
using EvdeFen.Sql;
using rxo220k;

namespace rxo220k
{
	internal sealed class WEU : IXl
	{
		/// <summary>
		/// FI assigns this field. The helpers read it for the log prefix through V(), so they only
		/// work after FI has set it.
		/// </summary>
		private WEK connection = null;
		private ILogger logger;

		public string FY()
		{
			return null;
		}

		public void FI(IDn iDn)
		{
			string text = iDn.nO("CacheType");
			// The entry is cast to WEK without a check, so any other type throws
			// InvalidCastException before any table is touched. The logger taken from it may be
			// null, and each log call tests for that.
			this.connection = (WEK)iDn.nj("connection");
			this.logger = this.connection.GetLogger();
			IDataAccess dataAccess;
			try
			{
				dataAccess = this.connection.CR(false);
			}
			catch (Exception e)
			{
				// If no data access can be obtained, nothing is dropped. The failure is rethrown
				// as IDH with an empty first argument, WnC.vp(e) as the second and the original
				// exception as the inner one.
				throw new IDH("", WnC.vp(e), e);
			}
			// The checks run in this order and each branch returns. A value that passes none of
			// them leaves every cache table untouched.
			if (WnC.Ep("ALL", text) || WnC.mU(text))
			{
				this.DropCacheTable(dataAccess, "sys_tables");
				this.DropCacheTable(dataAccess, "sys_sps");
				this.DropCacheTable(dataAccess, "sys_tablecolumns");
				this.DropCacheTable(dataAccess, "sys_spparams");
				return;
			}
			if (WnC.Ep("TABLES", text))
			{
				this.DropCacheTable(dataAccess, "sys_tables");
				return;
			}
			if (WnC.Ep("PROCEDURES", text))
			{
				this.DropCacheTable(dataAccess, "sys_sps");
				return;
			}
			if (WnC.Ep("TABLECOLUMNS", text))
			{
				// With a Name, only that entry's rows go and the table stays. For example, Name
				// "Orders" produces DELETE FROM [sys_tablecolumns] WHERE [TableName] = @p1 with p1
				// bound to "Orders".
				string text2 = iDn.nO("Name");
				if (WnC.mU(text2))
				{
					this.DropCacheTable(dataAccess, "sys_tablecolumns");
					return;
				}
				this.ClearCacheTable(dataAccess, "sys_tablecolumns", "TableName", text2);
				return;
			}
			else if (WnC.Ep("PROCEDUREPARAMETERS", text))
			{
				string text3 = iDn.nO("Name");
				if (WnC.mU(text3))
				{
					this.DropCacheTable(dataAccess, "sys_spparams");
					return;
				}
				this.ClearCacheTable(dataAccess, "sys_spparams", "ProcedureName", text3);
			}
		}

		/// <summary>
		/// Returns true only when GetColumns gives a non-null, non-empty array. Any exception is
		/// swallowed and counts as "absent", so the callers skip the table.
		/// </summary>
		private bool TableExists(IDataAccess iDataAccess, string text)
		{
			try
			{
				ColumnInfo[] columns = iDataAccess.GetColumns(null, null, text, null);
				return columns != null && columns.Length != 0;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Deletes rows from a cache table, filtered by one column when both the column name and
		/// the value are given. Failures are logged at level 1 and never reach FI.
		/// </summary>
		private void ClearCacheTable(IDataAccess iDataAccess, string text, string text2, string text3)
		{
			if (!this.TableExists(iDataAccess, text))
			{
				return;
			}
			IResultSet resultSet = null;
			IDataStatement dataStatement = null;
			JWR stringBuilder = new JWR();
			try
			{
				QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
				stringBuilder.zj("DELETE FROM [").zj(text).zj("]");
				// If either the column or the value fails this check, the statement has no WHERE
				// and deletes every row.
				if (!WnC.mU(text2) && !WnC.mU(text3))
				{
					stringBuilder.zj(" WHERE ").zj("[").zj(text2).zj("] = @p1");
					// The value travels as parameter p1 rather than inside the SQL text. The type
					// code 16 is passed on as given.
					queryParameterCollection.Add(new QueryParameter("p1", 16, text3));
				}
				dataStatement = iDataAccess.CreateStatement(new SQLQuery(SqlParser.Parse(stringBuilder.ToString()), 1));
				resultSet = iDataAccess.ExecuteQuery(dataStatement, queryParameterCollection, 0);
				if (this.logger != null)
				{
					this.logger.Log(3, "", "[{0}|Q-Id]\t[{2}|{3}] Cleared the cache table '{1}.'", new string[]
					{
						this.connection.V(),
						text,
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			catch (Exception ex)
			{
				if (this.logger != null)
				{
					this.logger.Log(1, "", "[{0}|Q-Id]\t[{4}|{5}] Unable to delete rows from the cache table '{1}'. Query:'{2}', Error: '{3}'", new string[]
					{
						this.connection.V(),
						text,
						stringBuilder.ToString(),
						WnC.vp(ex),
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			finally
			{
				// Each Close has its own try, so a failure closing the result set still lets the
				// statement be closed.
				if (resultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception)
					{
					}
				}
				if (dataStatement != null)
				{
					try
					{
						dataStatement.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Removes a whole cache table after TableExists confirms it. Errors are logged at level 1
		/// and swallowed, like in ClearCacheTable.
		/// </summary>
		private void DropCacheTable(IDataAccess iDataAccess, string text)
		{
			if (!this.TableExists(iDataAccess, text))
			{
				return;
			}
			IResultSet resultSet = null;
			IDataStatement dataStatement = null;
			JWR stringBuilder = new JWR();
			try
			{
				QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
				// IF EXISTS lets the statement run without error even if the table has disappeared
				// since the TableExists check.
				stringBuilder.zj("DROP TABLE IF EXISTS [").zj(text).zj("]");
				dataStatement = iDataAccess.CreateStatement(new SQLQuery(SqlParser.Parse(stringBuilder.ToString()), 1));
				resultSet = iDataAccess.ExecuteQuery(dataStatement, queryParameterCollection, 0);
				if (this.logger != null)
				{
					this.logger.Log(3, "", "[{0}|Q-Id]\t[{2}|{3}] Dropped the cache table '{1}'.", new string[]
					{
						this.connection.V(),
						text,
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			catch (Exception ex)
			{
				if (this.logger != null)
				{
					this.logger.Log(1, "", "[{0}|Q-Id]\t[{4}|{5}] Unable to drop the cache table '{1}'. Query:'{2}', Error: '{3}'", new string[]
					{
						this.connection.V(),
						text,
						stringBuilder.ToString(),
						WnC.vp(ex),
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			finally
			{
				if (resultSet != null)
				{
					try
					{
						resultSet.Close();
					}
					catch (Exception)
					{
					}
				}
				if (dataStatement != null)
				{
					try
					{
						dataStatement.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}
	}
}
