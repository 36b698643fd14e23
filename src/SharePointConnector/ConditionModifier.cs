namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Drops the comparisons that are always true ("WHERE 1 = 1", two equal constants) from a
	/// condition: D(condition) takes the condition, D() gives it back without them, or null (no
	/// condition, every row) when nothing else is left. A NOT over a condition that is always true
	/// stays as it is.
	/// </summary>
	internal sealed class ConditionModifier
	{
		private SqlConditionNode condition;

		public void D(SqlConditionNode condition)
		{
			this.condition = condition;
		}

		public object D()
		{
			return Reduce(condition);
		}

		private static SqlConditionNode Reduce(SqlConditionNode node)
		{
			SqlCriteria criteria = node as SqlCriteria;
			if (criteria != null)
			{
				return criteria.GetOperator() == ComparisonType.EQUAL && NormalizationUtil.Same(criteria.GetLeft(), criteria.GetRight()) ? null : node;
			}
			SqlCondition both = node as SqlCondition;
			if (both != null && both.GetLeft() is SqlConditionNode && both.GetRight() is SqlConditionNode)
			{
				SqlConditionNode left = Reduce((SqlConditionNode)both.GetLeft());
				SqlConditionNode right = Reduce((SqlConditionNode)both.GetRight());
				if (left == null || right == null)
				{
					return both.GetLogicOp() == SqlLogicalOperator.Or ? null : left ?? right;
				}
				return ReferenceEquals(left, both.GetLeft()) && ReferenceEquals(right, both.GetRight()) ? node : new SqlCondition(left, both.GetLogicOp(), right);
			}
			SqlConditionNot not = node as SqlConditionNot;
			if (not != null && not.GetCondition() is SqlConditionNode)
			{
				SqlConditionNode inner = Reduce((SqlConditionNode)not.GetCondition());
				return inner == null || ReferenceEquals(inner, not.GetCondition()) ? node : new SqlConditionNot(inner);
			}
			return node;
		}
	}
}
