/*
 * Clears cached metadata tables for one request. SynchronizeCache reads a cache type and an
 * optional name from the request context and opens the metadata cache store. It then either drops
 * whole cache tables or deletes only the rows for one table or procedure. Both helpers first check
 * the table through TableExists and do nothing if it is absent. They then run bracket-quoted SQL
 * on the cache store, log the outcome and close what they opened. The connection and logger fields
 * are set at the start of SynchronizeCache, so the helpers only work after it has run.
 */
using EvdeFen.Sql;
using System;
using System.Text;

namespace App.Licensing
{
	internal sealed class CacheSynchronizer : ISchemaCommand
	{
		private ProviderConnection connection;

		private ILogger logger;

		public string GetBlankName()
		{
			return null;
		}

		public void SynchronizeCache(RequestContext context)
		{
			string cacheType = context.GetInput("CacheType");
			// The context must hold a connection under the key "connection"; the cast and the
			// GetLogger call rely on it.
			connection = (ProviderConnection)context.GetObject("connection");
			logger = connection.GetLogger();
			IDataAccess dataAccess;
			try
			{
				dataAccess = connection.GetMetadataCache(false);
			}
			catch (Exception innerException)
			{
				// A failure opening the cache store is rethrown as a DataException carrying the
				// original message and exception, so no cache work is attempted.
				throw new DataException("", PlatformFilter.GetExceptionMessage(innerException), innerException);
			}
			// Matching is case-insensitive, so "all", "All" or a missing type all drop the four
			// cache tables. An unrecognised type reaches the bare return further down and changes
			// nothing.
			if (PlatformFilter.EqualsIgnoreCase("ALL", cacheType) || PlatformFilter.IsNullOrEmpty(cacheType))
			{
				DropCacheTable(dataAccess, "sys_tables");
				DropCacheTable(dataAccess, "sys_sps");
				DropCacheTable(dataAccess, "sys_tablecolumns");
				DropCacheTable(dataAccess, "sys_spparams");
				return;
			}
			if (PlatformFilter.EqualsIgnoreCase("TABLES", cacheType))
			{
				DropCacheTable(dataAccess, "sys_tables");
				return;
			}
			if (PlatformFilter.EqualsIgnoreCase("PROCEDURES", cacheType))
			{
				DropCacheTable(dataAccess, "sys_sps");
				return;
			}
			if (PlatformFilter.EqualsIgnoreCase("TABLECOLUMNS", cacheType))
			{
				// With a name, only that table's rows go: CacheType "TableColumns" with Name
				// "Orders" runs DELETE FROM [sys_tablecolumns] WHERE [TableName] = @p1 with p1 =
				// "Orders". Without a name the whole table is dropped.
				string tableName = context.GetInput("Name");
				if (PlatformFilter.IsNullOrEmpty(tableName))
				{
					DropCacheTable(dataAccess, "sys_tablecolumns");
				}
				else
				{
					DeleteCacheRows(dataAccess, "sys_tablecolumns", "TableName", tableName);
				}
				return;
			}
			if (!PlatformFilter.EqualsIgnoreCase("PROCEDUREPARAMETERS", cacheType))
			{
				return;
			}
			string procedureName = context.GetInput("Name");
			if (PlatformFilter.IsNullOrEmpty(procedureName))
			{
				DropCacheTable(dataAccess, "sys_spparams");
			}
			else
			{
				DeleteCacheRows(dataAccess, "sys_spparams", "ProcedureName", procedureName);
			}
		}

		/// <summary>
		/// The table counts as present only when GetColumns reports at least one column; a null or
		/// empty result, or any exception, means absent.
		/// </summary>
		private bool TableExists(IDataAccess dataAccess, string table)
		{
			try
			{
				ColumnInfo[] columns = dataAccess.GetColumns(null, null, table);
				if (columns != null && columns.Length > 0)
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
			}
			return false;
		}

		private void DeleteCacheRows(IDataAccess dataAccess, string table, string column, string value)
		{
			if (!TableExists(dataAccess, table))
			{
				return;
			}
			IResultSet resultSet = null;
			IDataStatement dataStatement = null;
			StringBuilder query = new StringBuilder();
			try
			{
				QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
				query.Append("DELETE FROM [").Append(table)
					.Append("]");
				// Table and column names are spliced into the text inside brackets, while the
				// value travels as parameter p1. If either column or value is empty, no WHERE
				// clause is added and every row is deleted.
				if (!PlatformFilter.IsNullOrEmpty(column) && !PlatformFilter.IsNullOrEmpty(value))
				{
					query.Append(" WHERE ").Append("[")
						.Append(column)
						.Append("] = @p1");
					queryParameterCollection.Add(new QueryParameter("p1", 16, value));
				}
				dataStatement = dataAccess.CreateStatement(new SQLQuery(SqlParser.Parse(query.ToString()), 1));
				resultSet = dataAccess.ExecuteQuery(dataStatement, queryParameterCollection, 0);
				if (logger != null)
				{
					logger.Log(3, "", "[{0}|Q-Id]\t[{2}|{3}] Cleared the cache table '{1}.'", new string[4]
					{
						connection.GetSessionId(),
						table,
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			catch (Exception ex2)
			{
				// Failures are only logged, not rethrown, so SynchronizeCache carries on with its
				// remaining tables.
				if (logger != null)
				{
					logger.Log(1, "", "[{0}|Q-Id]\t[{4}|{5}] Unable to delete rows from the cache table '{1}'. Query:'{2}', Error: '{3}'", new string[6]
					{
						connection.GetSessionId(),
						table,
						query.ToString(),
						PlatformFilter.GetExceptionMessage(ex2),
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			finally
			{
				// Each close is tried on its own and its exception ignored, so a failing
				// result-set close still lets the statement close.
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

		private void DropCacheTable(IDataAccess dataAccess, string table)
		{
			if (!TableExists(dataAccess, table))
			{
				return;
			}
			IResultSet resultSet = null;
			IDataStatement dataStatement = null;
			StringBuilder query = new StringBuilder();
			try
			{
				QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
				// IF EXISTS is kept even though TableExists was checked just above.
				query.Append("DROP TABLE IF EXISTS [").Append(table)
					.Append("]");
				dataStatement = dataAccess.CreateStatement(new SQLQuery(SqlParser.Parse(query.ToString()), 1));
				resultSet = dataAccess.ExecuteQuery(dataStatement, queryParameterCollection, 0);
				if (logger != null)
				{
					logger.Log(3, "", "[{0}|Q-Id]\t[{2}|{3}] Dropped the cache table '{1}'.", new string[4]
					{
						connection.GetSessionId(),
						table,
						"META",
						"Cache "
					}, "META", "Cache ");
				}
			}
			catch (Exception ex2)
			{
				if (logger != null)
				{
					logger.Log(1, "", "[{0}|Q-Id]\t[{4}|{5}] Unable to drop the cache table '{1}'. Query:'{2}', Error: '{3}'", new string[6]
					{
						connection.GetSessionId(),
						table,
						query.ToString(),
						PlatformFilter.GetExceptionMessage(ex2),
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
