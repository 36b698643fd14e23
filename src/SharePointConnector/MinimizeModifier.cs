namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Replaces two comparisons of one column with one constant joined by AND that no value can
	/// meet together by "NULL = NULL", which no row meets either:
	/// "WHERE A.Col1 &lt; 10 AND A.Col1 &gt; 10" becomes "WHERE NULL = NULL". Conditions under a NOT
	/// are left as they are.
	/// </summary>
	internal sealed class MinimizeModifier : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode condition)
		{
			if (condition is SqlConditionNot)
			{
				return condition;
			}
			SqlConditionNode visited = base.Visit(condition);
			SqlCondition both = visited as SqlCondition;
			SqlCriteria left = both == null ? null : both.GetLeft() as SqlCriteria;
			SqlCriteria right = both == null ? null : both.GetRight() as SqlCriteria;
			if (left == null || right == null || both.GetLogicOp() != SqlLogicalOperator.And || !(left.GetLeft() is SqlGeneralColumn)
				|| left.GetLeft().ToString() != right.GetLeft().ToString() || (Values(left.GetOperator()) & Values(right.GetOperator())) != 0)
			{
				return visited;
			}
			return !NormalizationUtil.Same(left.GetRight(), right.GetRight()) ? visited : new SqlCriteria(new SqlValueExpression(SqlValue.GetNullValueInstance()), ComparisonType.EQUAL, new SqlValueExpression(SqlValue.GetNullValueInstance()));
		}

		/// <summary>
		/// Where the values that meet the comparison lie against its constant: 1 below, 2 at it,
		/// 4 above; 7 for an operator this step does not read.
		/// </summary>
		private static int Values(ComparisonType op)
		{
			switch (op)
			{
				case ComparisonType.SMALLER: return 1;
				case ComparisonType.SMALLER_EQUAL: return 3;
				case ComparisonType.EQUAL: return 2;
				case ComparisonType.BIGGER_EQUAL: return 6;
				case ComparisonType.BIGGER: return 4;
				case ComparisonType.NOT_EQUAL: return 5;
				default: return 7;
			}
		}
	}
}
