/*
 * Replaces star columns in SELECT lists with explicit columns. hq first runs a NestedQueryVisitor
 * so that derived tables and subqueries are expanded before the outer list is read. It then walks
 * the select list and hands each star to ExpandWildcard, which takes the names from a derived
 * table's select list or, when useMetadata is set, from column metadata. An unqualified star is
 * split into one star per source table found through the shared SourceTableMatch. Columns that are
 * not stars keep their position, and the rebuilt list replaces the original.
 */
using EvdeFen.Sql;
using dgp220t;
using System;
using System.Collections.Generic;

namespace dgp220t
{
	internal sealed class AsteriskColumnExpander : kRo
	{
		/// <summary>
		/// When false, stars over base tables are kept as they are; the two-argument constructor
		/// leaves it false.
		/// </summary>
		private readonly bool useMetadata;

		public AsteriskColumnExpander(kRo parent, IList<Exception> errors) : this(parent, errors, false)
		{
		}

		public AsteriskColumnExpander(kRo parent, IList<Exception> errors, bool useMetadata) : base(parent, errors)
		{
			this.useMetadata = useMetadata;
		}

		/// <summary>
		/// Appends to columns the expansion of one table-qualified star; a star without a table
		/// adds nothing. tables is only used to find, by alias, the full source table whose
		/// catalog, schema and name the metadata lookup needs.
		/// </summary>
		private void ExpandWildcard(SqlWildcardColumn wildcard, SqlCollection<SqlColumn> columns, IDataMetadata metadata, SqlCollection<SqlTable> tables)
		{
			if (wildcard.GetTable() == null)
			{
				return;
			}
			// A derived table whose own select list is still a star cannot be expanded, so it
			// falls through to the else branch and the star is kept.
			if (wildcard.GetTable().IsNestedQueryTable() && !wildcard.GetTable().GetQuery().IsAsteriskQuery())
			{
				SqlCollection<SqlColumn> sqlCollection = wildcard.GetTable().GetQuery().GetColumns();
				SqlCollection<SqlColumn> sqlCollection2 = new SqlCollection<SqlColumn>();
				SqlUtilities.FetchElement<SqlColumn>(sqlCollection, sqlCollection2, new AsteriskColumnExpander.DuplicateAliasComparer<SqlColumn>());
				// For an inner list 'x AS k, y AS k' the comparer returns 0 for the second k; a
				// non-empty result here names the first collected alias as ambiguous.
				if (sqlCollection2.Size() > 0)
				{
					throw kGx.U("Column Ambiguous Exception", "Column '{0}' is ambiguous.", new object[]
					{
						sqlCollection2.Get(0).GetAlias()
					});
				}
				for (int i = 0; i < sqlCollection.Size(); i++)
				{
					SqlColumn sqlColumn = sqlCollection.Get(i);
					// Each new column points at the outer derived table and takes the inner alias
					// as its name, so outer references resolve against the derived table.
					columns.Add(new SqlGeneralColumn(wildcard.GetTable(), sqlColumn.GetAlias()));
				}
			}
			else if (wildcard.GetTable().IsSourceTable() && metadata != null && this.useMetadata)
			{
				SqlTable table = wildcard.GetTable();
				for (int j = 0; tables != null && j < tables.Size(); j++)
				{
					SqlTable sqlTable = tables.Get(j);
					// When no alias matches, the star's own table is used for the lookup.
					if (StringUtil.wQ(table.GetAlias(), sqlTable.GetAlias()))
					{
						table = sqlTable;
						break;
					}
				}
				ColumnInfo[] columnMetadata = metadata.GetColumnMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
				for (int k = 0; k < columnMetadata.Length; k++)
				{
					// Columns for which StringUtil.ws holds on the IsPseudoColumn extra info are
					// left out of the expansion.
					if (!StringUtil.ws(columnMetadata[k].GetExtraInfo("IsPseudoColumn"), false))
					{
						// The column is bound to the star's own table, not to the matched one.
						columns.Add(new SqlGeneralColumn(wildcard.GetTable(), columnMetadata[k].GetColumnName()));
					}
				}
			}
			else
			{
				columns.Add(wildcard);
			}
		}

		public override void hq(SqlStatement statement, IDataMetadata metadata)
		{
			if (statement is SqlSelectUnionStatement)
			{
				this.hq(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				this.hq(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			// Nested queries are processed first, and their failures go to base.Y instead of
			// stopping this statement.
			NestedQueryVisitor e = new NestedQueryVisitor(this, base.Y, metadata);
			statement.Accept(e);
			SqlSelectStatement sqlSelectStatement = (SqlSelectStatement)statement;
			// A main table with a pivot is left unexpanded.
			if (statement.GetTable() != null && statement.GetTable().GetPivot() != null)
			{
				return;
			}
			if (!sqlSelectStatement.IsAsteriskQuery())
			{
				return;
			}
			SqlCollection<SqlTable> sqlCollection = null;
			if (this.useMetadata)
			{
				// With metadata in use, the source tables are fetched up front so that qualified
				// stars can be matched to them.
				sqlCollection = SqlUtilities.GetTables(statement, AsteriskColumnExpander.tableMatch);
			}
			SqlCollection<SqlColumn> sqlCollection2 = statement.GetColumns();
			int num = sqlCollection2.Size();
			SqlCollection<SqlColumn> sqlCollection3 = new SqlCollection<SqlColumn>();
			for (int i = 0; i < num; i++)
			{
				SqlColumn sqlColumn = sqlCollection2.Get(i);
				if (!(sqlColumn is SqlWildcardColumn))
				{
					sqlCollection3.Add(sqlColumn);
				}
				else
				{
					if (sqlColumn.GetTable() == null)
					{
						if (null == sqlCollection)
						{
							// Loaded lazily, at most once, when an unqualified star appears.
							sqlCollection = SqlUtilities.GetTables(statement, AsteriskColumnExpander.tableMatch);
						}
						// With no source table, the star is kept unchanged.
						if (sqlCollection.Size() == 0)
						{
							sqlCollection3.Add(sqlColumn);
						}
						for (int j = 0; j < sqlCollection.Size(); j++)
						{
							SqlTable table = sqlCollection.Get(j);
							// For 'SELECT * FROM a JOIN b' this adds the expansions of a.* and
							// then b.*, in the order GetTables returns. null is passed because the
							// built star already holds its table.
							this.ExpandWildcard(new SqlWildcardColumn(table), sqlCollection3, metadata, null);
						}
					}
					else
					{
						this.ExpandWildcard((SqlWildcardColumn)sqlColumn, sqlCollection3, metadata, sqlCollection);
					}
				}
			}
			sqlSelectStatement.SetColumns(sqlCollection3);
		}

		/// <summary>
		/// Shared by all instances and built with unwinding turned off.
		/// </summary>
		private static ITableMatch tableMatch = new SourceTableMatch(false);

		/// <summary>
		/// Stateful: it remembers every non-null alias it has seen, so each select list needs a
		/// fresh instance, as ExpandWildcard creates.
		/// </summary>
		internal sealed class DuplicateAliasComparer<TColumn> : ISqlElementComparable<TColumn> where TColumn : SqlColumn
		{
			public int CompareTo(TColumn column)
			{
				if (null == column)
				{
					return -1;
				}
				// Columns without an alias are never counted as duplicates.
				if (null == column.GetAlias())
				{
					return -1;
				}
				if (this.seenAliases.ContainsKey(column.GetAlias()))
				{
					return 0;
				}
				this.seenAliases.O(column.GetAlias(), column.GetAlias());
				return -1;
			}

			private ItemMap<string, string> seenAliases = new ItemMap<string, string>();
		}
	}
}
