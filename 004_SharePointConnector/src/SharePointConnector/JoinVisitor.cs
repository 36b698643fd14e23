namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The visitor of the implicit joins (ImplicitCommaJoin, ImplicitNaturalJoin, ImplicitCrossJoin, ImplicitInnerJoin): turns the tables of a comma-separated FROM into joins of the given type. No file of the first commit holds what it rewrites, so it
	/// records a NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class JoinVisitor : ChainedNormalizer
	{
		public JoinVisitor(ChainedNormalizer n, IList<Exception> exceptions, EvdeFen.Sql.JoinType type) : base(n, exceptions)
		{
		}

		public override void VisitStatement(EvdeFen.Sql.SqlStatement stmt, EvdeFen.Sql.IDataMetadata dmeta)
		{
			throw NormalizationUtil.Missing(GetType().Name);
		}
	}
}
