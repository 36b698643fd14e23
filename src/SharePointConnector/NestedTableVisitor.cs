namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The AppendNestedQueryTableName step: a column without a qualifier in a SELECT whose FROM holds
	/// only nested queries is qualified with the one nested query whose select list gives that name.
	/// </summary>
	internal sealed class NestedTableVisitor : ChainedNormalizer
	{
		public NestedTableVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			new Qualifier().Modify(new SqlParser(stmt));
		}

		private sealed class Qualifier : SqlModifier
		{
			private SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();

			protected override bool Modify(SqlStatement statement)
			{
				// Each statement sees only its own FROM list. The finally block restores the
				// enclosing list even when Modify throws.
				SqlCollection<SqlTable> outer = tables;
				tables = statement is SqlSelectStatement ? ((SqlSelectStatement)statement).GetTables() : new SqlCollection<SqlTable>();
				try
				{
					return base.Modify(statement);
				}
				finally
				{
					tables = outer;
				}
			}

			protected override SqlColumn Visit(SqlColumn column)
			{
				// Only unqualified, non-wildcard columns are considered, and never those inside
				// the FROM clause itself.
				if (column is SqlGeneralColumn && !(column is SqlWildcardColumn) && column.GetTable() == null && _clause != CLAUSE_TYPE.TABLE)
				{
					SqlTable owner = null;
					foreach (SqlTable table in tables)
					{
						if (!table.IsNestedQueryTable())
						{
							// If any table in FROM is not a nested query, the column is left as it
							// is.
							return base.Visit(column);
						}
						if (Gives(table.GetQuery(), column.GetColumnName()))
						{
							// A second matching nested query resets owner to null, so an ambiguous
							// name stays unqualified.
							owner = owner == null ? table : null;
							if (owner == null)
							{
								return base.Visit(column);
							}
						}
					}
					if (owner != null)
					{
						column.SetTable(owner);
					}
				}
				return base.Visit(column);
			}

			private static bool Gives(SqlQueryStatement query, string name)
			{
				// For a UNION, the names come from the left-most branch's select list.
				while (query is SqlSelectUnionStatement)
				{
					query = ((SqlSelectUnionStatement)query).GetLeft();
				}
				foreach (SqlColumn column in query.GetColumns())
				{
					// Only aliases are compared, and the comparison ignores case.
					if (string.Equals(column.GetAlias(), name, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				return false;
			}
		}
	}
}
