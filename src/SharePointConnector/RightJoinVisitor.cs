namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The RightJoin step: a FROM that starts with "A RIGHT JOIN B ON c" becomes "B LEFT JOIN A ON c",
	/// the tables joined after B staying joined after A.
	/// </summary>
	internal sealed class RightJoinVisitor : ChainedNormalizer
	{
		public RightJoinVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			NormalizationUtil.EachSelect(stmt, select =>
			{
				SqlTable left = select.GetTable();
				SqlJoin join = left == null ? null : left.GetJoin();
				if (join != null && join.GetJoinType() == JoinType.RIGHT)
				{
					SqlTable right = join.GetTable();
					left.SetJoin(right.GetJoin());
					right.SetJoin(new SqlJoin(JoinType.LEFT, left, join.GetCondition(), join.IsEach(), join.HasOuter()));
					select.SetTable(right);
				}
			});
		}
	}
}
