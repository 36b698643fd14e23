namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The MinimizeCriteria step for the WHERE condition of an UPDATE or DELETE: runs MinimizeModifier.
	/// </summary>
	internal sealed class MinimizeVisitor : ChainedNormalizer
	{
		public MinimizeVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			new MinimizeModifier().Modify(new SqlParser(stmt));
		}
	}
}
