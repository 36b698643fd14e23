namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Turns "CASE WHEN x IN (a, b) THEN t ELSE e END = e" (t and e different constants) into
	/// "x NOT IN (a, b) OR x IS NULL", which holds for the same rows. A list that holds NULL is left
	/// as it is: there the CASE is always e while NOT IN would never be true.
	/// </summary>
	internal sealed class CaseToNotInModifier : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode condition)
		{
			SqlConditionNode visited = base.Visit(condition);
			SqlCriteria criteria = visited as SqlCriteria;
			SqlFormulaColumn caseColumn = criteria == null ? null : criteria.GetLeft() as SqlFormulaColumn;
			if (criteria == null || criteria.GetOperator() != ComparisonType.EQUAL || caseColumn == null || !"CASE".Equals(caseColumn.GetColumnName(), System.StringComparison.OrdinalIgnoreCase))
			{
				return visited;
			}
			SqlCollection<SqlExpression> parts = caseColumn.GetParameters();
			SqlCriteria inList = parts.Size() == 4 && parts.Get(0) == null ? parts.Get(1) as SqlCriteria : null;
			if (inList == null || inList.GetOperator() != ComparisonType.IN || !(inList.GetRight() is SqlExpressionList)
				|| !NormalizationUtil.Same(parts.Get(3), criteria.GetRight()) || NormalizationUtil.Same(parts.Get(2), criteria.GetRight()) || NormalizationUtil.Constant(parts.Get(2)) == null)
			{
				return visited;
			}
			foreach (SqlExpression item in ((SqlExpressionList)inList.GetRight()).GetExprList())
			{
				if (!(item is SqlValueExpression) || ((SqlValueExpression)item).IsParameter() || ((SqlValueExpression)item).Evaluate().IsNull())
				{
					return visited;
				}
			}
			return new SqlCondition(new SqlCriteria(inList.GetLeft(), ComparisonType.NOT_IN, inList.GetRight()), SqlLogicalOperator.Or,
				new SqlCriteria(inList.GetLeft(), ComparisonType.IS, new SqlValueExpression(SqlValue.GetNullValueInstance())));
		}
	}
}
