/*
 * Turns a SELECT into a RestStatement request and decides how much of the query HubSpot can
 * evaluate. Execute creates the statement, and ConfigureRequest fills it, walking joined tables
 * through AddTables, which records whether any table uses the objects API and whether the query
 * joins. PushExpression may first run a one-row count query through ExceedsSearchLimit. When that
 * total exceeds 10000, it turns off WHERE handling and pushdown on the statement. Unless pushdown
 * stays active, ApplyQueryStatement then pushes join conditions, registers unapplied order
 * columns, passes each binding to k, and through SetPartialRowCounts splits objects API tables
 * into column batches whose URLs stay within MaxUrlLength.
 */
using System;

namespace HubSpotConnector
{
	/// <summary>
	/// This class is the default implementation used to transform SqlQueryStatement objects into the requests
	/// that will be sent to HubSpot.
	/// </summary>
	/// <exclude />
	internal class HubSpotQueryExecutor : QueryExecutorBase
	{
		/// <summary>
		/// True once any table added by AddTables has other:isObjectsApiTable set; it is never
		/// reset.
		/// </summary>
		private bool hasObjectsApiTable;
		private bool includeArchived;
		/// <summary>
		/// First computed in ConfigureRequest, then refreshed from the statement after each
		/// PushExpression. When true, ApplyQueryStatement does nothing.
		/// </summary>
		private bool canPushdown;
		private bool hasJoins;
		/// <summary>
		/// Read in ApplyQueryStatement, defaulting to 16000, and used as the URL limit in
		/// CalculateColumnBatchSize.
		/// </summary>
		private int maxUrlLength;

		/// <exclude />
		public override void Execute()
		{
			try
			{
				this.B = new RestStatement();
				this.ConfigureRequest(B, true);
				bool isAssociation = AssociationReader.IsAssociationTable(((RestStatement)B).GetTable());
				if (isAssociation)
				{
					((RestStatement)B).SetMultiTable(true);
				}

				((RestStatement)B).SetInsertMode(((ConnectionSettings)this.l).GetBoolProperty("ExpandAssociations", false));
			}
			catch (ConnectorException exception)
			{
				// A ConnectorException is stored in base.Q instead of being thrown.
				base.Q = exception;
			}
		}

		/// <exclude />
		public void ConfigureRequest(RequestBuilder request, bool addTables)
		{
			EvdeFen.Sql.SqlStatement statement = QueryContext.GetQuery().GetStatement();
			// hasJoins and hasObjectsApiTable are set by AddTables. When addTables is false, as
			// from ExceedsSearchLimit, the values from the earlier call are reused.
			if (addTables)
			{
				this.AddTables(statement.GetTable(), true);
			}

			request.SetColumns(base.j);
			request.SetTable(ColumnMapper.FindTable(this.l, this.l.GetCatalogName(), this.l.GetSchemaName(), statement.GetTableName(), true, false));
			((RestStatement)request).SetFiltersDisabled(this.hasJoins);
			this.includeArchived = StringUtil.ParseBool(this.l.GetConnectionProperty("Archived"), false);
			((RestStatement)request).SetSkipFilters(this.includeArchived);
			// Pushdown needs an objects API table, archived rows left out, and a WHERE clause
			// present.
			this.canPushdown = this.hasObjectsApiTable && !this.includeArchived && QueryContext.GetQuery().GetStatement().GetCriteria() != null;
			((RestStatement)request).SetCanPushdown(this.canPushdown);
		}

		/// <summary>
		/// Add all 'SqlTables' to 'TableInfo' (and their extended properties),
		/// as well as the 'SqlColumns' for each table.
		/// </summary>
		/// <exclude />
		private void AddTables(EvdeFen.Sql.SqlTable table, bool isMainTable)
		{
			// Nested joins and joined tables are visited before the current table, so a joined
			// table lands in tables ahead of the main one. Nested query tables are not recorded,
			// and only non-main tables add their columns to base.j here.
			EvdeFen.Sql.TableInfo tableInfo;

			bool isNestedJoin = table.IsNestedJoinTable();
			if (isNestedJoin)
			{
				this.hasJoins = true;
				this.AddTables(table.GetNestedJoin(), false);
			}
			else
			{
				bool hasJoin = table.HasJoin();
				if (hasJoin)
				{
					this.hasJoins = true;
					this.AddTables(table.GetJoin().GetTable(), false);
				}

				bool isNestedQuery = table.IsNestedQueryTable();
				if (!isNestedQuery)
				{
					tableInfo = ColumnMapper.FindTable(this.l, this.l.GetCatalogName(), this.l.GetSchemaName(), table.GetName(), true, false);

					if (!this.hasObjectsApiTable)
					{
						this.hasObjectsApiTable = StringUtil.ParseBool(tableInfo.GetExtraInfo("other:isObjectsApiTable"), false);
					}

					this.schemaInfo.f(tableInfo);

					if (!isMainTable)
					{
						base.j.AddRange(ColumnMapper.GetTableColumns(this.l, this.l.GetCatalogName(), this.l.GetSchemaName(), table.GetName()));
					}

					this.tables.Add(table);
				}
			}
		}

		/// <exclude />
		protected internal override bool PushExpression(EvdeFen.Sql.SqlExpression expression)
		{
			bool pushed, result;

			try
			{
				// WHERE and pushdown are switched off only for an objects API query without joins
				// or archived rows whose count exceeds 10000. Because || stops early, the count
				// request is sent only when all earlier conditions fail.
				bool keepDefaults = this.hasJoins || !this.hasObjectsApiTable || this.includeArchived || !this.ExceedsSearchLimit();
				if (!keepDefaults)
				{
					((RestStatement)this.B).SetAllowWhere(false);
					((RestStatement)this.B).SetCanPushdown(false);
				}

				pushed = base.PushExpression(expression);
				this.canPushdown = ((RestStatement)this.B).GetCanPushdown();
			}
			catch (System.Exception)
			{
				// Any exception leaves the expression unpushed and clears canPushdown.
				pushed = false;
				this.canPushdown = false;
			}

			result = pushed;
			return result;
		}

		private bool ExceedsSearchLimit()
		{
			// A separate statement with page size 1 and page token "0" is built for the same
			// query, so B is not changed by the count.
			RestStatement request = new RestStatement();
			EvdeFen.Sql.SqlStatement statement = QueryContext.GetQuery().GetStatement();

			((RequestBuilder)request).SetStatementType(EvdeFen.Sql.StatementType.SELECT);
			request.SetTableName(statement.GetTableName());
			request.SetStatement(statement);
			this.ConfigureRequest(request, false);

			((RequestBuilder)request).SetPageSize(1);
			request.SetPageToken("0");

			((RequestBuilder)request).ProcessStatement();

			// No count request is sent when the query cannot be pushed down or needs
			// post-filtering.
			bool canCount = request.GetCanPushdown() && !request.requiresPostFilter;
			if (!canCount)
			{
				return false;
			}

			string url = request.GetRequestUrl();
			string body = request.BuildSelectBody(QueryContext.GetQuery(), true);
			// URL and body sit inside single-quoted literals, so EscapeLiteral doubles each quote;
			// for example, O'Neil becomes O''Neil.
			IResponse[] rows = ApiRequester.D("EXEC [hubspotv3].[GetTotalCountForQuery] EndpointUrl='" + EscapeLiteral(url) + "', RequestBody = '" + EscapeLiteral(body) + "'", (ConnectionSettings)this.l);

			this.l.SetConnectionProperty("_timeSentLastRequest", "" + ClockSource.NowMilliseconds());

			// At least one row is needed, and a missing or unparseable totalcount counts as 0.
			return (rows.Length > 0 && StringUtil.ParseInt(rows[0].GetValue("totalcount"), 0) > 10000);
		}

		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <exclude />
		protected internal override bool CanPushFilter(EvdeFen.Sql.SqlExpression expression)
		{
			try
			{
				return this.B.PushWhere(expression);
			}
			catch (ConnectorException)
			{
				return false;
			}
		}

		/// <exclude />
		protected internal override bool CanPushOrder(EvdeFen.Sql.SqlOrderSpec orderSpec)
		{
			// An order spec the statement cannot apply is kept in orderColumns when it is a plain
			// column, so ApplyQueryStatement can register it. Any exception reports the order as
			// not pushed.
			bool pushed, result;

			try
			{
				pushed = this.B.ApplyOrderSpec(orderSpec);

				bool handled = pushed;
				if (!handled)
				{
					bool isColumn = orderSpec.GetExpr() is EvdeFen.Sql.SqlColumn;
					if (isColumn)
					{
						this.orderColumns.Add((EvdeFen.Sql.SqlColumn)orderSpec.GetExpr());
					}
				}
			}
			catch (System.Exception)
			{
				pushed = false;
			}

			result = pushed;
			return result;
		}

		/// <exclude />
		protected internal override void ApplyQueryStatement(EvdeFen.Sql.SqlQueryStatement statement)
		{
			this.maxUrlLength = ((ConnectionSettings)this.l).GetIntProperty("MaxUrlLength", 16000);
			int index;

			bool skip = this.canPushdown;
			if (!skip)
			{
				for (index = 0; index < this.tables.Size(); index++)
				{
					EvdeFen.Sql.SqlTable table = this.tables.Get(index);

					if (table.HasJoin())
					{
						// A ConnectorException from one join condition is ignored, so the
						// remaining tables are still processed.
						try
						{
							((RestStatement)this.B).PushCriteria(table.GetJoin().GetCondition(), 0, false, false, true);
						}
						catch (ConnectorException)
						{
						}
					}
				}

				for (index = 0; index < this.orderColumns.Size(); index++)
				{
					((RestStatement)this.B).RegisterColumn(this.orderColumns.Get(index));
				}

				if (this.B != null)
				{
					LookupTable<object, ResultStatus> bindings = ((RestStatement)this.B).GetBindings();
					IKeyEnumerator keys;
					for (keys = bindings.GetKeyEnumerator(); keys.HasMoreElements(); )
					{
						object key = keys.NextElement();
						this.k(key, bindings.Get(key));
					}
				}

				this.SetPartialRowCounts();
			}
		}

		/// <summary>
		/// Only objects API tables, and only while pushdown is off, get a ROWCOUNT status with the
		/// computed batch size, and then v is called with ResultInfo.Partial. A size of zero or
		/// less, including the -1 error result, leaves the table unchanged.
		/// </summary>
		private void SetPartialRowCounts()
		{
			for (int index = 0; index < this.tables.Size(); index++)
			{
				EvdeFen.Sql.SqlTable table = this.tables.Get(index);

				bool skip = !this.IsObjectsApiTable(table.GetName()) || this.canPushdown;
				if (!skip)
				{
					int batchSize = this.CalculateColumnBatchSize(table.GetName());
					skip = batchSize <= 0;
					if (!skip)
					{
						this.k(table, new ResultStatus(ResultStatus.Rp.ROWCOUNT, batchSize));
						this.v(EvdeFen.Sql.ResultInfo.Partial);
					}
				}
			}
		}

		private bool IsObjectsApiTable(string tableName)
		{
			try
			{
				return StringUtil.ParseBool(this.schemaInfo.MB(tableName, "other:isObjectsApiTable"), false);
			}
			catch (System.Exception)
			{
				return false;
			}
		}


		/// <summary>
		/// Splits the table's columns into batches whose URL length stays within maxUrlLength. It
		/// returns 0 when all columns fit, or when even one column does not. The first overflow
		/// sets the batch size to the columns that fit, and a later overflow shrinks the size by
		/// one and rescans from the second batch. For example, with limit 100, base 60 and 15 per
		/// column, the third column reaches 105, so the size becomes 2. Other exceptions in the
		/// loop return -1.
		/// </summary>
		private int CalculateColumnBatchSize(string tableName)
		{
			int batchSize = 0;
			SchemaList<string> columns = ((RestStatement)this.B).GetColumnsForTable(tableName);
			SchemaList<string> keyColumns = this.GetKeyColumnNames(tableName);

			try
			{
				// Key column names are counted once in the base length, and key columns themselves
				// add nothing per column.
				int keysLength = StringUtil.Join(",", StringUtil.ToArray(keyColumns)).Length;
				int baseLength = this.GetBaseUrlLength(tableName) + keysLength;
				int urlLength = baseLength;
				int count = 0;
				try
				{
					for (int index = 0; index < columns.Size(); index++)
					{
						string columnName = columns.Get(index);
						EvdeFen.Sql.ColumnInfo column = HubSpotApiHelpers.FindColumn(base.j, tableName, columnName);
						int columnLength = column.GetIsKey() ? 0 : ("," + StringUtil.Coalesce(column.GetExtraInfo("other:internalname"), columnName)).Length;

						urlLength += columnLength;
						count++;
						bool tooLong = urlLength > this.maxUrlLength;
						bool batchFull = batchSize > 0 && !(count < batchSize);

						if (tooLong)
						{
							if (batchSize <= 0)
							{
								batchSize = count - 1;
								urlLength = baseLength + columnLength;
								count = 1;

								if (batchSize <= 0)
								{
									break;
								}

								index = batchSize;
							}
							else
							{
								batchSize--;
								if (batchSize <= 0)
								{
									break;
								}

								index = batchSize - 1;
								count = 0;
								urlLength = baseLength;
							}
						}
						else if (batchFull)
						{
							count = 0;
							urlLength = baseLength;
						}
					}
				}
				catch (System.Exception)
				{
					batchSize = -1;
				}

				return batchSize;
			}
			catch (ConnectorException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns lower-cased names of key columns whose table matches, ignoring case, or null on
		/// any exception.
		/// </summary>
		private SchemaList<string> GetKeyColumnNames(string tableName)
		{
			SchemaList<string> keyColumns;

			try
			{
				keyColumns = new SchemaList<string>();
				EvdeFen.Sql.ColumnInfo[] columns = base.j.ToArray();
				for (int index = 0; index < columns.Length; index++)
				{
					EvdeFen.Sql.ColumnInfo column = columns[index];

					bool skip = !column.GetIsKey() || !StringUtil.EqualsIgnoreCase(tableName, column.GetTableName());
					if (!skip)
					{
						keyColumns.Add(column.GetColumnName().ToLower());
					}
				}

				return keyColumns;
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Measures a GET select URL built without a query, so it has no projection, then adds
		/// "&amp;properties=" so the prefix every batch carries is counted. When there is no key
		/// value, a ten-character next value is passed, so an after parameter of that size is
		/// included. Any exception gives -1.
		/// </summary>
		private int GetBaseUrlLength(string tableName)
		{
			EvdeFen.Sql.TableInfo tableInfo = this.schemaInfo.v(tableName);

			bool useCustomBaseUrl = StringUtil.ParseBool(tableInfo.GetExtraInfo("other:useCustomBaseURL"), false);

			string keyValue = ((RestStatement)this.B).GetKeyValue();
			bool expandAssociations = ((RestStatement)this.B).GetIsInsertMode();
			string idFilter = ((RestStatement)this.B).GetIdFilterValue();
			string typeFilter = ((RestStatement)this.B).GetTypeFilterValue();

			try
			{
				int pageSize = StringUtil.ParseInt(this.l.GetConnectionProperty("PageSize"), 100);
				string url = HubSpotApiHelpers.BuildSelectUrl((RestStatement)this.B, tableInfo, new LookupTable<string, PropertyValue>(), false, useCustomBaseUrl, pageSize, StringUtil.IsNullOrEmpty(keyValue) ? "XXXXXXXXXX" : "", this.includeArchived, null, base.j, keyValue, expandAssociations, typeFilter, idFilter) + "&properties=";
				return url.Length;
			}
			catch (System.Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Receives each table's TableInfo through f in AddTables and is read by table name in
		/// IsObjectsApiTable and GetBaseUrlLength.
		/// </summary>
		private SchemaInfoProvider schemaInfo = new SchemaInfoProvider();
		/// <summary>
		/// Holds the tables AddTables visited, excluding nested query tables.
		/// </summary>
		private SchemaList<EvdeFen.Sql.SqlTable> tables = new SchemaList<EvdeFen.Sql.SqlTable>();
		private SchemaList<EvdeFen.Sql.SqlColumn> orderColumns = new SchemaList<EvdeFen.Sql.SqlColumn>();
	}
}
