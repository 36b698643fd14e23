/*
 * Fills in a missing catalog or schema on the tables of a SELECT from table metadata, falling back
 * to view metadata. hq splits unions, processes nested queries through NestedQueryVisitor, and
 * then resolves the main table and walks its join chain. It rebuilds the chain through kCq.f
 * whenever a joined table is replaced. A nested join is resolved by wrapping it in a temporary
 * SELECT and calling hq on it. Non-query statements, null metadata and a function-value main table
 * leave the statement as it is.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class TableSchemaResolver : kRo
	{
		public TableSchemaResolver(kRo parent, IList<Exception> errors) : base(parent, errors)
		{
		}

		public override void hq(SqlStatement statement, IDataMetadata metadata)
		{
			if (!(statement is SqlQueryStatement))
			{
				return;
			}
			if (statement is SqlSelectUnionStatement)
			{
				this.hq(((SqlSelectUnionStatement)statement).GetLeft(), metadata);
				this.hq(((SqlSelectUnionStatement)statement).GetRight(), metadata);
				return;
			}
			SqlSelectStatement sqlSelectStatement = (SqlSelectStatement)statement;
			// Nested queries are visited even when metadata is null, though inside them the same
			// null check also stops resolution.
			statement.Accept(new NestedQueryVisitor(this, base.Y, metadata));
			if (metadata == null)
			{
				return;
			}
			SqlTable sqlTable = sqlSelectStatement.GetTable();
			if (sqlTable == null)
			{
				return;
			}
			if (sqlTable.IsFunctionValueTable())
			{
				return;
			}
			sqlTable = this.ResolveTable(sqlTable, metadata);
			SqlJoin sqlJoin = sqlTable.GetJoin();
			while (sqlJoin != null)
			{
				SqlTable table = this.ResolveTable(sqlJoin.GetTable(), metadata);
				// Reference equality tells whether ResolveTable built a new table; only then is
				// the join rebuilt with the same type, condition, IsEach and HasOuter.
				if (!ReferenceEquals(table, sqlJoin.GetTable()))
				{
					sqlTable = kCq.f(sqlTable, sqlJoin, new SqlJoin(sqlJoin.GetJoinType(), table, sqlJoin.GetCondition(), sqlJoin.IsEach(), sqlJoin.HasOuter()));
				}
				// The resolved table keeps its join, so the walk continues along the same chain.
				sqlJoin = table.GetJoin();
			}
			sqlSelectStatement.SetTable(sqlTable);
		}

		private SqlTable ResolveTable(SqlTable table, IDataMetadata metadata)
		{
			if (table.IsNestedJoinTable())
			{
				SqlSelectStatement sqlSelectStatement = new SqlSelectStatement(null);
				sqlSelectStatement.SetTable(table.GetNestedJoin());
				sqlSelectStatement.SetColumns(new SqlCollection<SqlColumn>());
				this.hq(sqlSelectStatement, metadata);
				// A new wrapper, keeping the alias and join, is built only when the inner hq
				// replaced the nested join's table.
				if (!ReferenceEquals(table.GetNestedJoin(), sqlSelectStatement.GetTable()))
				{
					table = new SqlTable(null, null, null, table.GetAlias(), table.GetJoin(), sqlSelectStatement.GetTable(), null, null);
				}
				return table;
			}
			if (table.IsNestedQueryTable())
			{
				return table;
			}
			// A lookup happens only when the catalog or schema is missing, and the parts already
			// known narrow it. For example, orders with no schema and one matching table
			// C.S.orders becomes C.S.orders with its alias and join kept; no match leaves it
			// unchanged.
			if (table.GetCatalog() == null || table.GetSchema() == null)
			{
				TableInfo tableInfo = TableSchemaResolver.FindTableInfo(table, metadata);
				if (tableInfo != null)
				{
					table = new SqlTable(tableInfo.GetCatalogName(), tableInfo.GetSchemaName(), table.GetName(), table.GetAlias(), table.GetJoin());
				}
				return table;
			}
			return table;
		}

		private static TableInfo FindTableInfo(SqlTable table, IDataMetadata metadata)
		{
			TableInfo[] tableMetadata = metadata.GetTableMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
			TableInfo tableInfo = TableSchemaResolver.GetSingleTableInfo(table, tableMetadata);
			if (tableInfo != null)
			{
				return tableInfo;
			}
			TableInfo[] viewMetadata = metadata.GetViewMetadata(table.GetCatalog(), table.GetSchema(), table.GetName());
			tableInfo = TableSchemaResolver.GetSingleTableInfo(table, viewMetadata);
			return tableInfo;
		}

		private static TableInfo GetSingleTableInfo(SqlTable table, TableInfo[] infos)
		{
			// More than one match throws an exception. When this runs on an inner query,
			// NestedQueryVisitor records it in the errors list.
			if (infos != null && infos.Length > 1)
			{
				throw kGx.U("Table Ambiguous Exception", "Table '{0}' is ambiguous.", new object[]
				{
					table.GetFullName()
				});
			}
			if (infos != null && infos.Length == 1)
			{
				return infos[0];
			}
			return null;
		}
	}
}
