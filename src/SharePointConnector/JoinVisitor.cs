namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The implicit-join steps: each comma of a FROM ("FROM A, B") becomes a join of the type given
	/// (CROSS JOIN, NATURAL JOIN or INNER JOIN without ON); with COMMA the commas stay.
	/// </summary>
	internal sealed class JoinVisitor : ChainedNormalizer
	{
		private readonly JoinType type;

		public JoinVisitor(ChainedNormalizer n, IList<Exception> exceptions, JoinType type) : base(n, exceptions)
		{
			this.type = type;
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			NormalizationUtil.EachSelect(stmt, select =>
			{
				for (SqlTable table = select.GetTable(); table != null && table.HasJoin(); table = table.GetJoin().GetTable())
				{
					SqlJoin join = table.GetJoin();
					if (join.GetJoinType() == JoinType.COMMA)
					{
						table.SetJoin(new SqlJoin(type, join.GetTable(), null, join.IsEach(), false));
					}
				}
			});
		}
	}
}
