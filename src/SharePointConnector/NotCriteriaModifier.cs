namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Pushes a NOT into the condition it stands before: a comparison takes the opposite operator
	/// ("NOT A.C1 &lt; 10" becomes "A.C1 &gt;= 10"), AND and OR swap with a NOT on each side, and
	/// two NOTs cancel. A NOT before any other condition (LIKE, EXISTS, IN (SELECT ...)) stays.
	/// </summary>
	internal sealed class NotCriteriaModifier : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode condition)
		{
			SqlConditionNot not = condition as SqlConditionNot;
			if (not != null && not.GetCondition() is SqlConditionNode)
			{
				SqlConditionNode negated = Negate((SqlConditionNode)not.GetCondition());
				if (negated != null)
				{
					return Visit(negated);
				}
			}
			return base.Visit(condition);
		}

		/// <summary>
		/// The condition that is true where condition is false, or null when it has none but NOT.
		/// </summary>
		private static SqlConditionNode Negate(SqlConditionNode condition)
		{
			if (condition is SqlConditionNot && ((SqlConditionNot)condition).GetCondition() is SqlConditionNode)
			{
				return (SqlConditionNode)((SqlConditionNot)condition).GetCondition();
			}
			SqlCondition both = condition as SqlCondition;
			if (both != null && both.GetLeft() is SqlConditionNode && both.GetRight() is SqlConditionNode)
			{
				SqlLogicalOperator op = both.GetLogicOp() == SqlLogicalOperator.And ? SqlLogicalOperator.Or : SqlLogicalOperator.And;
				return new SqlCondition(Not((SqlConditionNode)both.GetLeft()), op, Not((SqlConditionNode)both.GetRight()));
			}
			SqlCriteria criteria = condition as SqlCriteria;
			if (criteria == null || criteria.GetCustomOp() != null)
			{
				return null;
			}
			ComparisonType op2;
			switch (criteria.GetOperator())
			{
				case ComparisonType.EQUAL: op2 = ComparisonType.NOT_EQUAL; break;
				case ComparisonType.NOT_EQUAL: op2 = ComparisonType.EQUAL; break;
				case ComparisonType.BIGGER: op2 = ComparisonType.SMALLER_EQUAL; break;
				case ComparisonType.BIGGER_EQUAL: op2 = ComparisonType.SMALLER; break;
				case ComparisonType.SMALLER: op2 = ComparisonType.BIGGER_EQUAL; break;
				case ComparisonType.SMALLER_EQUAL: op2 = ComparisonType.BIGGER; break;
				case ComparisonType.IS: op2 = ComparisonType.IS_NOT; break;
				case ComparisonType.IS_NOT: op2 = ComparisonType.IS; break;
				case ComparisonType.IN: op2 = ComparisonType.NOT_IN; break;
				case ComparisonType.NOT_IN: op2 = ComparisonType.IN; break;
				default: return null;
			}
			return new SqlCriteria(criteria.GetLeft(), op2, null, criteria.GetRight(), criteria.GetEscape());
		}

		private static SqlConditionNode Not(SqlConditionNode condition)
		{
			return Negate(condition) ?? new SqlConditionNot(condition);
		}
	}
}
