namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of AnonymousAlias. Both select-list items without an alias and nested queries without
	/// one (FROM (SELECT ...)) are anonymous, and nothing says which of them get an alias, nor what
	/// alias. No file of the first commit holds the rewrite, so it records a NotSupportedException in
	/// the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class AnonymousAliasNormalizer : Normalizer
	{
		public AnonymousAliasNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.AnonymousAlias, dmeta, exceptions)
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
