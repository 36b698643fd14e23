namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Gives each function column of the outer select list that has no alias the name it is shown
	/// under as its alias, so that later steps see every formula column with one.
	/// </summary>
	internal sealed class FormulaAliasModifier : SqlModifier
	{
		protected override SqlColumn Visit(SqlColumn column)
		{
			SqlFormulaColumn formula = column as SqlFormulaColumn;
			if (formula != null && _clause == CLAUSE_TYPE.COLUMNS && _statuses.Y() == null && !formula.HasAlias())
			{
				SqlFormulaColumn aliased = new SqlFormulaColumn(formula.GetColumnName(), formula.GetAlias(), formula.GetParameters(), formula.GetOverClause());
				aliased.SetTable(formula.GetTable());
				return aliased;
			}
			return base.Visit(column);
		}
	}
}
