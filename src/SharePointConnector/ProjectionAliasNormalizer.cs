namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of ReplaceAliasInProjection. In standard SQL a select list names no alias of its own,
	/// and nothing says which names the step replaces (a lateral alias, a nested query's column alias)
	/// nor how an item keeps its name. No file of the first commit holds the rewrite, so it records a
	/// NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class ProjectionAliasNormalizer : Normalizer
	{
		public ProjectionAliasNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ReplaceAliasInProjection, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			E.Add(NormalizationUtil.Missing(K()));
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
