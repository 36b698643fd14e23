namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// Points the columns of each (nested) SELECT at the FROM-clause table they name: the one
	/// whose alias or name qualifies them, or the only table when they are not qualified.
	/// </summary>
	internal sealed class TableAliasVisitor : ChainedNormalizer
	{
		public TableAliasVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			new Resolver().Modify(new SqlParser(stmt));
		}

		private sealed class Resolver : SqlModifier
		{
			private SqlCollection<SqlTable> _tables = new SqlCollection<SqlTable>();
			private SqlStatement _statement;

			protected override bool Modify(SqlStatement statement)
			{
				SqlCollection<SqlTable> outer = _tables;
				SqlStatement outerStatement = _statement;
				_statement = statement;
				SqlSelectStatement select = statement as SqlSelectStatement;
				_tables = select != null ? select.GetTables() : new SqlCollection<SqlTable>();
				if (select == null && statement.GetTable() != null)
				{
					_tables.Add(statement.GetTable());
				}
				try
				{
					return base.Modify(statement);
				}
				finally
				{
					_tables = outer;
					_statement = outerStatement;
				}
			}

			protected override SqlColumn Visit(SqlColumn column)
			{
				// An ORDER BY name that is a select-list alias names that column, not a table's.
				if ((column is SqlGeneralColumn || column is SqlWildcardColumn) && !(_clause == CLAUSE_TYPE.ORDERBY && column.GetTable() == null && IsAlias(column.GetColumnName())))
				{
					SqlTable qualifier = column.GetTable();
					SqlTable found = null;
					foreach (SqlTable table in _tables)
					{
						if (qualifier == null ? _tables.Size() == 1 : (Same(qualifier.GetName(), table.GetAlias()) || Same(qualifier.GetName(), table.GetName())) && (qualifier.GetSchema() == null || Same(qualifier.GetSchema(), table.GetSchema())))
						{
							found = table;
						}
					}
					if (found != null && !ReferenceEquals(found, qualifier) && !(column is SqlWildcardColumn && qualifier == null))
					{
						column.SetTable(found);
					}
				}
				return base.Visit(column);
			}

			private bool IsAlias(string name)
			{
				foreach (SqlColumn selected in _statement.GetColumns())
				{
					if (selected.HasAlias() && Same(selected.GetAlias(), name))
					{
						return true;
					}
				}
				return false;
			}

			private static bool Same(string a, string b)
			{
				return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
