using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Builds a copy of a column with another table (e) and, when given, another alias (B(alias));
	/// B() gives the column.
	/// </summary>
	internal sealed class kLt
	{
		private SqlColumn column;

		private SqlTable table;

		private string alias;

		private bool aliasSet;

		public kLt d(SqlExpression source)
		{
			column = (SqlColumn)source;
			return this;
		}

		public kLt e(SqlTable table)
		{
			this.table = table;
			return this;
		}

		public kLt B(string alias)
		{
			this.alias = alias;
			aliasSet = true;
			return this;
		}

		public SqlColumn B()
		{
			// An alias set through B(alias), even a null one, overrides the column's own alias; a
			// null alias then means the copy has none.
			string name = aliasSet ? alias : column.GetAlias();
			bool hasAlias = aliasSet ? alias != null : column.HasAlias();
			SqlColumn copy;
			if (column is SqlFormulaColumn)
			{
				SqlFormulaColumn formula = (SqlFormulaColumn)column;
				copy = new SqlFormulaColumn(formula.GetColumnName(), name, formula.GetParameters(), hasAlias, null);
				copy.SetTable(table);
			}
			else if (column is SqlWildcardColumn)
			{
				// A wildcard copy takes only the new table; name and alias do not apply to it.
				copy = new SqlWildcardColumn(table);
			}
			else
			{
				copy = new SqlGeneralColumn(table, column.GetColumnName(), name, column.GetValueExpr(), hasAlias);
			}
			// Metadata carries over to the copy for every kind of column.
			copy.SetMetadata(column.GetMetadata());
			return copy;
		}
	}
}
