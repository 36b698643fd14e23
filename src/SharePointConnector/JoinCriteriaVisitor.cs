namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The CriteriaInJoin step: a JOIN without ON becomes a comma join, so that it is not taken for
	/// an inner join ("FROM A JOIN B JOIN C ON ..." becomes "FROM A, B JOIN C ON ...").
	/// </summary>
	internal sealed class JoinCriteriaVisitor : ChainedNormalizer
	{
		public JoinCriteriaVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			NormalizationUtil.EachSelect(stmt, select =>
			{
				for (SqlTable table = select.GetTable(); table != null && table.HasJoin(); table = table.GetJoin().GetTable())
				{
					SqlJoin join = table.GetJoin();
					if (join.GetJoinType() == JoinType.INNER && join.GetCondition() == null)
					{
						table.SetJoin(new SqlJoin(JoinType.COMMA, join.GetTable(), null, join.IsEach(), false));
					}
				}
			});
		}
	}
}
