namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The EquiInnerJoin step: for each column of the equalities between two columns in the ON
	/// of an inner join, "column IS NOT NULL" is added to the WHERE condition, inside a NOT that
	/// stands for the whole condition: "FROM A JOIN B ON A.C1 = B.C2 WHERE NOT (x)" becomes
	/// "... WHERE NOT (x AND (A.C1 IS NOT NULL AND B.C2 IS NOT NULL))".
	/// </summary>
	internal sealed class InnerJoinVisitor : ChainedNormalizer
	{
		public InnerJoinVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			NormalizationUtil.EachSelect(stmt, select =>
			{
				SqlConditionNode notNull = null;
				for (SqlTable table = select.GetTable(); table != null && table.HasJoin(); table = table.GetJoin().GetTable())
				{
					if (table.GetJoin().GetJoinType() == JoinType.INNER)
					{
						notNull = NotNull(table.GetJoin().GetCondition(), notNull);
					}
				}
				SqlConditionNode where = select.GetCriteria();
				if (notNull == null)
				{
					return;
				}
				if (where is SqlConditionNot)
				{
					select.SetCriteria(new SqlConditionNot(new SqlCondition(((SqlConditionNot)where).GetCondition(), SqlLogicalOperator.And, notNull)));
				}
				else
				{
					select.SetCriteria(where == null ? notNull : new SqlCondition(where, SqlLogicalOperator.And, notNull));
				}
			});
		}

		/// <summary>
		/// found joined by AND to "IS NOT NULL" of both columns of each equality of columns that
		/// condition holds through AND.
		/// </summary>
		private static SqlConditionNode NotNull(SqlExpression condition, SqlConditionNode found)
		{
			SqlCondition both = condition as SqlCondition;
			if (both != null && both.GetLogicOp() == SqlLogicalOperator.And)
			{
				return NotNull(both.GetRight(), NotNull(both.GetLeft(), found));
			}
			SqlCriteria criteria = condition as SqlCriteria;
			if (criteria == null || criteria.GetOperator() != ComparisonType.EQUAL || !(criteria.GetLeft() is SqlGeneralColumn) || !(criteria.GetRight() is SqlGeneralColumn))
			{
				return found;
			}
			foreach (SqlExpression column in new[] { criteria.GetLeft(), criteria.GetRight() })
			{
				SqlConditionNode isNotNull = new SqlCriteria(column, ComparisonType.IS_NOT, new SqlValueExpression(SqlValue.GetNullValueInstance()));
				found = found == null ? isNotNull : new SqlCondition(found, SqlLogicalOperator.And, isNotNull);
			}
			return found;
		}
	}
}
