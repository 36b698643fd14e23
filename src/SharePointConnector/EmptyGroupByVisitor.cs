namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The visitor of EmptyGroupBy. No file of the first commit holds what it rewrites, so it
	/// records a NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class EmptyGroupByVisitor : ChainedNormalizer
	{
		public EmptyGroupByVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(EvdeFen.Sql.SqlStatement stmt, EvdeFen.Sql.IDataMetadata dmeta)
		{
			throw NormalizationUtil.Missing(GetType().Name);
		}
	}
}
