/*
 * Works out ColumnInfo metadata for the columns of a parsed SQL statement and reports each result
 * to a visitor. Table references come from the select's tables and joins, and any name that
 * matches a WITH entry is swapped for that entry's query. A table's columns are read from a
 * subquery through a cloned child analyzer, or from a nested join, a table-valued function, or the
 * column metadata of the metadata source or connection. Name lookups go through MatchableList
 * subclasses: they always try a strict pass first, and add a loose pass afterwards unless
 * ExactMatch is set. Loaded column arrays live in a ColumnMetadataCache that clones share, and the
 * table list is built once per statement.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal sealed class SqlStatementAnalyzer
	{
		/// <summary>
		/// Pairs a table reference with the column array loaded for it. These entries are what
		/// ColumnMetadataCache stores and searches.
		/// </summary>
		internal sealed class TableColumnsEntry
		{
			public SqlTable Table;

			public ColumnInfo[] Columns;
		}

		/// <summary>
		/// Holds the tables of the statement under analysis, searchable by alias through FindMatch.
		/// </summary>
		internal sealed class TableAliasList : MatchableList<SqlTable, string>
		{
			public TableAliasList(int x) : base(x)
			{
			}

			/// <summary>
			/// The alias is read from the nested join when there is one, so a parenthesised join is
			/// found by its own alias. The loose flag selects AttributeMatcher.gh over AttributeMatcher.gJ.
			/// </summary>
			protected override bool Matches(SqlTable a, string b, bool L)
			{
				string text;
				if (a.GetNestedJoin() != null)
				{
					text = a.GetNestedJoin().GetAlias();
				}
				else
				{
					text = a.GetAlias();
				}
				if (L)
				{
					return AttributeMatcher.gh(text, b);
				}
				return AttributeMatcher.gJ(text, b);
			}
		}

		/// <summary>
		/// Holds the columns of one table, searchable by column name. FindMatch decides whether
		/// only gJ is tried, or gJ first and then gh.
		/// </summary>
		internal sealed class ColumnNameList : MatchableList<ColumnInfo, string>
		{
			public ColumnNameList(int x) : base(x)
			{
			}

			protected override bool Matches(ColumnInfo a, string b, bool L)
			{
				if (L)
				{
					return AttributeMatcher.gh(a.GetColumnName(), b);
				}
				return AttributeMatcher.gJ(a.GetColumnName(), b);
			}
		}

		internal sealed class TableMetadataList : MatchableList<TableColumnsEntry, SqlTable>
		{
			public TableMetadataList(int x) : base(x)
			{
			}

			/// <summary>
			/// A cached entry matches when its name matches. Its catalog and schema must also
			/// match, but each is checked only when the cached table has one. Example: a cached
			/// table with a null catalog and schema dbo matches a request for any catalog, provided
			/// the schema and name match.
			/// </summary>
			protected override bool Matches(TableColumnsEntry a, SqlTable b, bool L)
			{
				if (L)
				{
					if (a.Table.GetCatalog() != null && !AttributeMatcher.gh(a.Table.GetCatalog(), b.GetCatalog()))
					{
						return false;
					}
					if (a.Table.GetSchema() != null && !AttributeMatcher.gh(a.Table.GetSchema(), b.GetSchema()))
					{
						return false;
					}
					if (AttributeMatcher.gh(a.Table.GetName(), b.GetName()))
					{
						return true;
					}
				}
				else
				{
					if (a.Table.GetCatalog() != null && !AttributeMatcher.gJ(a.Table.GetCatalog(), b.GetCatalog()))
					{
						return false;
					}
					if (a.Table.GetSchema() != null && !AttributeMatcher.gJ(a.Table.GetSchema(), b.GetSchema()))
					{
						return false;
					}
					if (AttributeMatcher.gJ(a.Table.GetName(), b.GetName()))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gives formula typing the connection, converters, comparer and functions of a
		/// RowStateTracker built for the statement. Column metadata comes instead from the owning
		/// analyzer's ColumnMetaReader.
		/// </summary>
		internal sealed class AnalyzerFormulaContext : FormulaEvaluationContext
		{
			private SqlStatementAnalyzer analyzer;

			private RowStateTracker tracker;

			public AnalyzerFormulaContext(SqlStatementAnalyzer owner, DataContext context, SqlStatement sqlStatement)
			{
				analyzer = owner;
				tracker = new RowStateTracker(context, sqlStatement, null);
			}

			public override IDataConnection GetConnection()
			{
				return tracker.GetConnection();
			}

			public override IValueConverter GetConverter()
			{
				return tracker.GetConverter();
			}

			public override IValueConverter GetClientConverter()
			{
				return tracker.GetClientConverter();
			}

			public override IValueComparer GetComparer()
			{
				return tracker.GetComparer();
			}

			public override ColumnInfo GetMetadata(SqlColumn column)
			{
				// A formula column has no stored metadata, so null is returned instead of a
				// lookup.
				if (column is SqlFormulaColumn)
				{
					return null;
				}
				return analyzer.GetColumnMetaReader().GetColumnMeta(column);
			}

			public override IFunction GetFunction(SqlFormulaColumn column)
			{
				return tracker.GetFunction(column);
			}

			public override bool GetAcceptSourceDateTimeString()
			{
				return base._acceptSourceDateTimeString;
			}

			public override LookupTable<string, object> GetPreEvaluateValues()
			{
				return base._preEvaluateValues;
			}
		}

		/// <summary>
		/// Bit values combined in the analyzer's flags. ExactMatch limits FindMatch to its strict
		/// pass. NormalizeIdentifiers makes LoadColumns pass the schema and table name through
		/// AttributeMatcher.yU. Any value without the ExactMatch bit, LooseMatch included, gives
		/// the two-pass search.
		/// </summary>
		public static class AnalyzerFlags
		{
			public static readonly int ExactMatch = 1;

			public static readonly int LooseMatch = 2;

			public static readonly int NormalizeIdentifiers = 4;
		}

		internal abstract class MatchableList<TItem, TKey> : ItemList<TItem> where TItem : class
		{
			protected ItemList<TItem> items;

			protected int flags;

			protected MatchableList(int matchFlags)
			{
				flags = matchFlags;
				items = new ItemList<TItem>();
			}

			protected abstract bool Matches(TItem item, TKey key, bool loose);

			/// <summary>
			/// With ExactMatch, this returns the first item for which Matches with loose false is
			/// true. Otherwise the strict pass runs over every item first, and only then the loose
			/// pass runs. So a strict match later in the list beats a loose match earlier: if A
			/// matches only loosely and B strictly, B is returned. When neither pass finds an item,
			/// including on an empty list, the result is null.
			/// </summary>
			public TItem FindMatch(TKey key)
			{
				if ((flags & AnalyzerFlags.ExactMatch) > 0)
				{
					for (int i = 0; i < GetCount(); i++)
					{
						TItem val = GetAt(i);
						if (Matches(val, key, false))
						{
							return val;
						}
					}
				}
				else
				{
					for (int j = 0; j < GetCount(); j++)
					{
						TItem val2 = GetAt(j);
						if (Matches(val2, key, false))
						{
							return val2;
						}
					}
					for (int k = 0; k < GetCount(); k++)
					{
						TItem val3 = GetAt(k);
						if (Matches(val3, key, true))
						{
							return val3;
						}
					}
				}
				return null;
			}

			public void AddRange(TItem[] values)
			{
				// A null array adds nothing, which covers LoadColumns returning null.
				if (values != null)
				{
					for (int i = 0; i < values.Length; i++)
					{
						Add(values[i]);
					}
				}
			}

			public int GetCount()
			{
				return Count;
			}

			public TItem GetAt(int index)
			{
				return this[index];
			}
		}

		/// <summary>
		/// Remembers the column arrays loaded per table, so a table referenced again is resolved
		/// without another metadata call.
		/// </summary>
		internal sealed class ColumnMetadataCache
		{
			private TableMetadataList entries;

			private bool exactMatch;

			public ColumnMetadataCache()
			{
				exactMatch = false;
			}

			/// <summary>
			/// This only affects the list created by the first Cache call, so it must be set before
			/// anything is cached.
			/// </summary>
			public void SetExactMatch(bool value)
			{
				exactMatch = value;
			}

			/// <summary>
			/// Appends without checking for an existing entry. A table cached twice keeps both
			/// entries, and Lookup finds the earlier one.
			/// </summary>
			public void Cache(SqlTable table, ColumnInfo[] columns)
			{
				if (entries == null)
				{
					entries = new TableMetadataList(exactMatch ? AnalyzerFlags.ExactMatch : AnalyzerFlags.LooseMatch);
				}
				TableColumnsEntry entry = new TableColumnsEntry();
				entry.Table = table;
				entry.Columns = columns;
				entries.Add(entry);
			}

			/// <summary>
			/// Returns null both when nothing matches and when the matching entry holds a null
			/// array. A cached null therefore reads as a miss, and LoadColumns fetches and appends
			/// again.
			/// </summary>
			public ColumnInfo[] Lookup(SqlTable table)
			{
				if (entries == null)
				{
					return null;
				}
				TableColumnsEntry entry = entries.FindMatch(table);
				if (entry != null)
				{
					return entry.Columns;
				}
				return null;
			}
		}

		private IDataConnection connection;

		private IDataMetadata metadata;

		private SqlStatement statement;

		private int flags;

		private ColumnMetaReader columnMetaReader;

		private FormulaEvaluationContext formulaContext;

		/// <summary>
		/// Set by CloneAnalyzer to the analyzer that made the clone. FindTable walks this chain
		/// outward to resolve aliases of enclosing queries.
		/// </summary>
		private SqlStatementAnalyzer parent;

		private ColumnMetadataCache columnCache;

		/// <summary>
		/// Built lazily by GetTables and reset to null by SetStatement. A clone starts with null
		/// and builds its own list from its statement.
		/// </summary>
		private TableAliasList tables;
		public SqlStatementAnalyzer(IDataConnection conn, SqlStatement sqlStatement)
		{
			connection = conn;
			statement = sqlStatement;
			columnCache = new ColumnMetadataCache();
			flags = 0;
		}

		/// <summary>
		/// Used only by CloneAnalyzer, whose initializer fills in connection, statement, cache,
		/// flags and parent.
		/// </summary>
		private SqlStatementAnalyzer()
		{
			columnCache = new ColumnMetadataCache();
			flags = 0;
		}

		/// <summary>
		/// Setting ExactMatch also switches the cache to the strict pass, but clearing the bit
		/// later does not switch it back. The cache list also keeps the mode it had when it was
		/// first filled.
		/// </summary>
		public void SetFlags(int value)
		{
			flags = value;
			if ((flags & AnalyzerFlags.ExactMatch) > 0)
			{
				columnCache.SetExactMatch(true);
			}
		}

		public SqlStatement GetStatement()
		{
			return statement;
		}

		/// <summary>
		/// The cache and table list belong to the previous statement, so both are dropped.
		/// </summary>
		public void SetStatement(SqlStatement sqlStatement)
		{
			statement = sqlStatement;
			columnCache = new ColumnMetadataCache();
			tables = null;
		}

		/// <summary>
		/// Resolves one select column and reports it to visitor.kN; a wildcard is reported once for
		/// every column it expands to. A bare * expands every table from GetTables, while t.*
		/// expands only the table with alias t. A plain column is looked up by name in its owning
		/// table. Formulas, constants and operations are typed through the formula builder, and a
		/// subquery column must yield exactly one column. Any other column kind throws.
		/// </summary>
		public void ResolveColumn(SqlColumn column, IMetaInfoVisitor visitor)
		{
			if (column is SqlWildcardColumn)
			{
				SqlTable table = column.GetTable();
				if (table == null)
				{
					TableAliasList tableList = GetTables();
					for (int i = 0; i < tableList.GetCount(); i++)
					{
						SqlTable sqlTable = tableList.GetAt(i);
						// Wildcard expansion passes allowDualTable as true, while a named column
						// lookup passes false.
						ItemEnumerator<ColumnInfo> enumerator = GetTableColumns(sqlTable, true).v();
						try
						{
							while (enumerator.MoveNext())
							{
								ColumnInfo current = enumerator.Current;
								visitor.kN(GetColumnMetaReader(), sqlTable, column, current);
							}
						}
						finally
						{
							if (enumerator != null)
							{
								((IDisposable)enumerator).Dispose();
							}
						}
					}
					return;
				}
				SqlTable aliasedTable = GetTables().FindMatch(table.GetAlias());
				if (aliasedTable == null)
				{
					throw ErrorFactory2.D("StatementAnalyze", "Unable to find the table '{0}'.", table.GetAlias());
				}
				ItemEnumerator<ColumnInfo> v = GetTableColumns(aliasedTable, true).v();
				try
				{
					while (v.MoveNext())
					{
						ColumnInfo current2 = v.Current;
						visitor.kN(GetColumnMetaReader(), aliasedTable, column, current2);
					}
					return;
				}
				finally
				{
					if (v != null)
					{
						((IDisposable)v).Dispose();
					}
				}
			}
			if (column is SqlGeneralColumn)
			{
				// An unqualified column passes a null alias, which FindTable answers with the
				// statement's own main table.
				SqlTable ownerTable = FindTable((column.GetTable() != null) ? column.GetTable().GetAlias() : null);
				if (ownerTable == null)
				{
					throw ErrorFactory2.D("StatementAnalyze", "Unable to find the table for the column '{0}'.", column.GetColumnName());
				}
				ColumnInfo columnInfo = GetTableColumns(ownerTable, false).FindMatch(column.GetColumnName());
				if (columnInfo == null)
				{
					// The one-element array lets visitor.Sd report back. If array[0] is still
					// false, the COLUMN_NOT_FOUND error is thrown. Otherwise execution continues,
					// and kN receives a null ColumnInfo.
					bool[] array = new bool[1];
					ConnectorException exception = ErrorFactory2.D("COLUMN_NOT_FOUND", "Unable to find the column '{0}' in the table '{1}'.", column.GetColumnName(), ownerTable.GetFullName());
					visitor.Sd(GetColumnMetaReader(), ownerTable, column, exception, array);
					if (!array[0])
					{
						throw exception;
					}
				}
				visitor.kN(GetColumnMetaReader(), ownerTable, column, columnInfo);
			}
			else if (column is SqlFormulaColumn || column is SqlConstantColumn || column is SqlOperationColumn)
			{
				IFormula formula = ((ConnectionContext2)connection).dE().Build(column);
				ResultDataType resultDataType = formula.GetResultDataType(GetFormulaContext());
				// Metadata for a computed column: ordinal -1, no catalog, schema or table, the
				// name and alias from the column, and the type, size, precision and scale from the
				// formula's result type.
				ColumnInfo columnInfo2 = new ColumnInfo(-1, null, null, null, null, column.GetColumnName(), column.GetAlias(), resultDataType.DataType, -1, resultDataType.ColumnSize, resultDataType.Precision, resultDataType.Scale, false, false, false, true, true, false, false, null, null, (Hashtable)null);
				visitor.kN(GetColumnMetaReader(), null, column, columnInfo2);
			}
			else if (column is SqlSubQueryColumn)
			{
				SqlSubQueryExpression sqlSubQueryExpression = (SqlSubQueryExpression)((SqlSubQueryColumn)column).GetExpr();
				// The subquery runs in a clone, so it shares the column cache and can resolve
				// outer aliases through parent.
				SqlStatementAnalyzer subAnalyzer = CloneAnalyzer();
				subAnalyzer.statement = sqlSubQueryExpression.GetQuery();
				ItemList<MetaInfo> metas = subAnalyzer.GetColumnMetaReader().GetColumnMetas();
				ColumnInfo infos;
				// A null list, or one with zero or several columns, throws below.
				if (metas != null && metas.uI() == 1)
				{
					infos = metas.Ic(0);
				}
				else
				{
					throw ErrorFactory2.D("StatementAnalyze", "Unable to find the sub query column '{0}' in the table.", column.GetColumnName());
				}
				visitor.kN(GetColumnMetaReader(), null, column, infos);
			}
			else
			{
				throw ErrorFactory2.D("StatementAnalyze", "Not Support the column type.");
			}
		}

		/// <summary>
		/// Uses none of this analyzer's state. It only hands each table that TableReferenceVisitor
		/// visits in sqlStatement to the visitor.
		/// </summary>
		public void AnalyzeStatement(SqlStatement sqlStatement, LSW visitor)
		{
			new TableReferenceVisitor(visitor).Walk(sqlStatement);
		}

		/// <summary>
		/// A plain table reference whose name matches a WITH entry under gh is replaced by a new
		/// SqlTable over that entry's query, keeping the reference's alias, so its columns later
		/// come through the subquery path. The first matching entry wins. Nested query and nested
		/// join tables, a null WITH clause, or no match return the table unchanged, and null
		/// returns null.
		/// </summary>
		private static SqlTable ResolveCommonTable(SqlCollection<SqlCommonTableExpression> withClause, SqlTable table)
		{
			if (table == null)
			{
				return null;
			}
			if (withClause != null && !table.IsNestedQueryTable() && !table.IsNestedJoinTable())
			{
				for (int i = 0; i < withClause.Size(); i++)
				{
					SqlCommonTableExpression sqlCommonTableExpression = withClause.Get(i);
					if (AttributeMatcher.gh(table.GetName(), sqlCommonTableExpression.GetName()))
					{
						return new SqlTable(sqlCommonTableExpression.GetQuery(), sqlCommonTableExpression.GetName(), table.GetAlias());
					}
				}
			}
			return table;
		}

		private TableAliasList GetTables()
		{
			if (tables == null)
			{
				tables = new TableAliasList(flags);
				SqlStatement sqlStatement = statement;
				// For a UNION, the loop follows GetLeft down to the leftmost select, whose tables
				// are the ones used. If a non-select statement is reached there, it throws below.
				if (statement is SqlSelectUnionStatement)
				{
					while (sqlStatement is SqlSelectUnionStatement)
					{
						sqlStatement = ((SqlSelectUnionStatement)sqlStatement).GetLeft();
					}
				}
				if (sqlStatement is SqlSelectStatement)
				{
					tables.L(GetSelectTables((SqlSelectStatement)sqlStatement));
				}
				else
				{
					throw ErrorFactory2.D("StatementAnalyze", "Not Support.");
				}
				// Join tables are added after the select's tables, each resolved against the WITH
				// clause, and null join tables are skipped.
				if (sqlStatement.IsJoinQuery())
				{
					SqlCollection<SqlJoin> joins = ((SqlQueryStatement)sqlStatement).GetJoins();
					for (int i = 0; i < joins.Size(); i++)
					{
						SqlTable sqlTable = joins.Get(i).GetTable();
						if (sqlTable != null)
						{
							tables.Add(ResolveCommonTable(sqlStatement.GetWithClause(), sqlTable));
						}
					}
				}
			}
			return tables;
		}

		private SqlCollection<SqlTable> GetSelectTables(SqlSelectStatement selectStatement)
		{
			SqlCollection<SqlTable> selectTables = selectStatement.GetTables();
			SqlCollection<SqlCommonTableExpression> withClause = selectStatement.GetWithClause();
			// With no WITH entries, the statement's own collection is returned. Otherwise a new
			// collection is built, so the statement's list is never changed.
			if (withClause != null && withClause.Size() > 0)
			{
				SqlCollection<SqlTable> sqlCollection = new SqlCollection<SqlTable>(selectTables.Size());
				for (int i = 0; i < selectTables.Size(); i++)
				{
					sqlCollection.Add(ResolveCommonTable(withClause, selectTables.Get(i)));
				}
				return sqlCollection;
			}
			return selectTables;
		}

		/// <summary>
		/// With IncludeDualTable on and a name that NameHelper.r accepts, the columns come from
		/// NameHelper.b without querying the source. With NormalizeIdentifiers set, the schema and
		/// name pass through AttributeMatcher.yU unless NameHelper.h is true for the name. The catalog is
		/// never changed. The result is cached even when it is null.
		/// </summary>
		private ColumnInfo[] LoadColumns(SqlTable table, bool allowDualTable)
		{
			ColumnInfo[] array = columnCache.Lookup(table);
			if (array == null)
			{
				if (allowDualTable && AttributeMatcher.gS(connection.GetConnectionProperty("IncludeDualTable"), false) && NameHelper.r(table.GetCatalog(), table.GetSchema(), table.GetName()))
				{
					array = NameHelper.b(table.GetCatalog(), table.GetSchema(), table.GetName());
				}
				else
				{
					string catalog = table.GetCatalog();
					string schema = table.GetSchema();
					string name = table.GetName();
					if ((flags & AnalyzerFlags.NormalizeIdentifiers) > 0 && !NameHelper.h(name))
					{
						schema = AttributeMatcher.yU(schema);
						name = AttributeMatcher.yU(name);
					}
					// The metadata source is used when one is set; otherwise the connection is
					// asked for the columns.
					if (metadata != null)
					{
						array = metadata.GetColumnMetadata(catalog, schema, name);
					}
					else
					{
						array = connection.GetColumns(catalog, schema, name);
					}
				}
				columnCache.Cache(table, array);
			}
			return array;
		}

		/// <summary>
		/// Builds a fresh searchable list on every call and picks the column source by table kind,
		/// in this order: subquery (including WITH tables turned into subqueries), nested join,
		/// table-valued function, then plain table. Subquery columns are rebuilt with ordinal -1,
		/// the table's alias and each subquery column's alias, and pivot columns are then appended
		/// after them.
		/// </summary>
		private ColumnNameList GetTableColumns(SqlTable table, bool allowDualTable)
		{
			ColumnNameList columns = new ColumnNameList(flags);
			if (table.GetQuery() != null)
			{
				SqlQueryStatement query = table.GetQuery();
				SqlStatementAnalyzer subAnalyzer = CloneAnalyzer();
				subAnalyzer.statement = query;
				ItemList<MetaInfo> metas = subAnalyzer.GetColumnMetaReader().GetColumnMetas();
				for (int i = 0; i < metas.get_Count(); i++)
				{
					MetaInfo metaInfo = metas.get_Item(i);
					columns.Add(new ColumnInfo(-1, null, null, table.GetAlias(), metaInfo.GetColumnAlias(), metaInfo.GetDataType(), metaInfo.GetBinaryDataType(), metaInfo.GetColumnSize(), metaInfo.GetPrecision(), metaInfo.GetScale(), false, false, false, true, true, false, false, metaInfo.GetDescription(), metaInfo.GetReference(), InfoUtilities.GetExtraInfo((ColumnInfo)metaInfo)));
				}
				if (table.GetPivot() != null)
				{
					ApplyPivot(table.GetPivot(), columns);
				}
			}
			else if (table.GetNestedJoin() != null)
			{
				// For a nested join, columns are loaded for the inner table itself, through the
				// cache.
				columns.AddRange(LoadColumns(table.GetNestedJoin(), allowDualTable));
			}
			else if (table.IsFunctionValueTable())
			{
				columns.AddRange(oR.p(table.GetTableValueFunction()).GetMetadata());
			}
			else
			{
				columns.AddRange(LoadColumns(table, allowDualTable));
			}
			return columns;
		}

		/// <summary>
		/// Appends the columns that a PIVOT or UNPIVOT produces to the source columns, which are
		/// left in place. For PIVOT, the value column's metadata is copied to one new column per
		/// plain column in the IN list, named after that entry. For example, value column amount
		/// with IN (Jan, Feb) adds Jan and Feb, both typed like amount. For UNPIVOT, the first
		/// listed column's metadata types the new value column, and the pivot column is added with
		/// type code 16 and size 2000. If the source metadata cannot be found, nothing is added.
		/// </summary>
		private void ApplyPivot(SqlPIVOT pivot, ColumnNameList columns)
		{
			if (PIVOTType.PIVOT == pivot.GetType())
			{
				SqlColumn valueColumn = pivot.GetValueColumn();
				ColumnInfo columnInfo = null;
				if (valueColumn is SqlGeneralColumn)
				{
					SqlGeneralColumn sqlGeneralColumn = (SqlGeneralColumn)valueColumn;
					columnInfo = columns.FindMatch(sqlGeneralColumn.GetColumnName());
				}
				else
				{
					// A computed value column is typed by evaluating its formula against the
					// columns gathered so far.
					IFormula formula = ((ConnectionContext2)connection).dE().Build(valueColumn);
					RowStateTracker tracker = new RowStateTracker((ConnectionContext2)connection, null, columns.f());
					ResultDataType resultDataType = formula.GetResultDataType(tracker);
					columnInfo = new ColumnInfo(-1, null, null, null, null, valueColumn.GetColumnName(), valueColumn.GetAlias(), resultDataType.DataType, -1, resultDataType.ColumnSize, resultDataType.Precision, resultDataType.Scale, false, false, false, true, true, false, false, null, null, (Hashtable)null);
				}
				if (columnInfo == null)
				{
					return;
				}
				SqlExpression[] columnList = pivot.GetColumnList();
				foreach (SqlExpression sqlExpression in columnList)
				{
					if (sqlExpression is SqlGeneralColumn)
					{
						SqlGeneralColumn sqlGeneralColumn2 = (SqlGeneralColumn)sqlExpression;
						columns.Add(new ColumnInfo(-1, columnInfo.GetCatalogName(), columnInfo.GetSchemaName(), columnInfo.GetTableName(), columnInfo.GetTableAlias(), sqlGeneralColumn2.GetColumnName(), sqlGeneralColumn2.GetAlias(), columnInfo.GetDataType(), -1, columnInfo.GetColumnSize(), columnInfo.GetPrecision(), columnInfo.GetScale(), false, false, false, true, true, false, false, null, null, (Hashtable)null));
					}
				}
			}
			else
			{
				if (PIVOTType.UNPIVOT != pivot.GetType())
				{
					return;
				}
				ColumnInfo columnInfo2 = null;
				SqlExpression[] columnList2 = pivot.GetColumnList();
				if (columnList2 != null && columnList2.Length >= 1 && columnList2[0] is SqlGeneralColumn)
				{
					columnInfo2 = columns.FindMatch(((SqlGeneralColumn)columnList2[0]).GetColumnName());
				}
				if (columnInfo2 == null)
				{
					return;
				}
				SqlColumn valueColumn2 = pivot.GetValueColumn();
				columns.Add(new ColumnInfo(-1, columnInfo2.GetCatalogName(), columnInfo2.GetSchemaName(), columnInfo2.GetTableName(), columnInfo2.GetTableAlias(), valueColumn2.GetColumnName(), valueColumn2.GetAlias(), columnInfo2.GetDataType(), -1, columnInfo2.GetColumnSize(), columnInfo2.GetPrecision(), columnInfo2.GetScale(), false, false, false, true, true, false, false, null, null, (Hashtable)null));
				SqlColumn pivotColumn = pivot.GetPivotColumn();
				columns.Add(new ColumnInfo(-1, columnInfo2.GetCatalogName(), columnInfo2.GetSchemaName(), columnInfo2.GetTableName(), columnInfo2.GetTableAlias(), pivotColumn.GetColumnName(), pivotColumn.GetAlias(), 16, -1, 2000, 0, 0, false, false, false, true, true, false, false, null, null, (Hashtable)null));
			}
		}

		/// <summary>
		/// A null alias means an unqualified column, so the statement's own table, resolved against
		/// the WITH clause, is returned. Otherwise the alias is searched in this analyzer's tables
		/// and then in each parent's in turn, so a correlated subquery can reference an outer
		/// alias. The outermost analyzer's result, null or not, is returned.
		/// </summary>
		private SqlTable FindTable(string alias)
		{
			if (alias == null)
			{
				SqlTable table = statement.GetTable();
				SqlCollection<SqlCommonTableExpression> withClause = statement.GetWithClause();
				if (withClause == null || table == null)
				{
					return table;
				}
				return ResolveCommonTable(withClause, table);
			}
			for (SqlStatementAnalyzer analyzer = this; analyzer != null; analyzer = analyzer.parent)
			{
				SqlTable sqlTable = analyzer.GetTables().FindMatch(alias);
				if (sqlTable == null && analyzer.parent != null)
				{
					continue;
				}
				return sqlTable;
			}
			return null;
		}

		private FormulaEvaluationContext GetFormulaContext()
		{
			if (formulaContext == null)
			{
				formulaContext = new AnalyzerFormulaContext(this, (DataContext)connection, statement);
			}
			return formulaContext;
		}

		private ColumnMetaReader GetColumnMetaReader()
		{
			if (columnMetaReader == null)
			{
				columnMetaReader = new ColumnMetaReader(this);
			}
			return columnMetaReader;
		}

		/// <summary>
		/// The clone shares the connection, flags and column cache and starts with the same
		/// statement, which callers then overwrite. It has this analyzer as parent, and its table
		/// list, reader and formula context are built afresh.
		/// </summary>
		protected internal SqlStatementAnalyzer CloneAnalyzer()
		{
			return new SqlStatementAnalyzer
			{
				connection = connection,
				statement = statement,
				columnCache = columnCache,
				flags = flags,
				parent = this
			};
		}
	}
}
