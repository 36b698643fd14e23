namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The visitor of the sub-queries that TableExprWithQuery and Distinct walk into. No file of the first commit holds what it rewrites, so it
	/// records a NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class SubQueryVisitor : ChainedNormalizer
	{
		public SubQueryVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public SubQueryVisitor(ChainedNormalizer n, IList<Exception> exceptions, bool nested) : base(n, exceptions)
		{
		}

		public override void VisitStatement(EvdeFen.Sql.SqlStatement stmt, EvdeFen.Sql.IDataMetadata dmeta)
		{
			throw NormalizationUtil.Missing(GetType().Name);
		}
	}
}
