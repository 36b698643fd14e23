namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Puts an arithmetic operation that stands on the right of a comparison on its left:
	/// "WHERE ? &lt; B.C1 + 10" becomes "WHERE B.C1 + 10 &gt; ?".
	/// </summary>
	internal sealed class OperationModifier : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode condition)
		{
			SqlConditionNode visited = base.Visit(condition);
			SqlCriteria criteria = visited as SqlCriteria;
			if (criteria != null && IsOperation(criteria.GetRight()) && !IsOperation(criteria.GetLeft()))
			{
				return CriteriaModifier.Swap(criteria) ?? visited;
			}
			return visited;
		}

		private static bool IsOperation(SqlExpression expr)
		{
			return expr is SqlOperationExpression || expr is SqlOperationColumn;
		}
	}
}
