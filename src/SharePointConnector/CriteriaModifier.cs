namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Puts the column on the left of a comparison with a constant or a parameter:
	/// "WHERE 10 &lt; A.C1" becomes "WHERE A.C1 &gt; 10".
	/// </summary>
	internal sealed class CriteriaModifier : SqlModifier
	{
		protected override SqlConditionNode Visit(SqlConditionNode condition)
		{
			SqlConditionNode visited = base.Visit(condition);
			SqlCriteria criteria = visited as SqlCriteria;
			if (criteria != null && criteria.GetLeft() is SqlValueExpression && criteria.GetRight() is SqlColumn)
			{
				return Swap(criteria) ?? visited;
			}
			return visited;
		}

		/// <summary>
		/// The comparison with its sides swapped and its operator turned to match, or null for an
		/// operator that has no mirror (LIKE, IN, IS ...).
		/// </summary>
		internal static SqlCriteria Swap(SqlCriteria criteria)
		{
			ComparisonType op;
			switch (criteria.GetOperator())
			{
				case ComparisonType.EQUAL: case ComparisonType.NOT_EQUAL: op = criteria.GetOperator(); break;
				case ComparisonType.BIGGER: op = ComparisonType.SMALLER; break;
				case ComparisonType.BIGGER_EQUAL: op = ComparisonType.SMALLER_EQUAL; break;
				case ComparisonType.SMALLER: op = ComparisonType.BIGGER; break;
				case ComparisonType.SMALLER_EQUAL: op = ComparisonType.BIGGER_EQUAL; break;
				default: return null;
			}
			return new SqlCriteria(criteria.GetRight(), op, criteria.GetLeft());
		}
	}
}
