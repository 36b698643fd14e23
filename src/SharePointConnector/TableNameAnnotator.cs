namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of AnnotateTableName, which the option ResolveSingleTableNames turns on.
	/// ResolveTableAlias already points the unqualified columns of a single-table select at its table,
	/// and nothing says what this step annotates beyond that. No file of the first commit holds the
	/// rewrite, so it records a NotSupportedException in the list of errors and leaves the statement as
	/// it is.
	/// </summary>
	internal sealed class TableNameAnnotator : Normalizer
	{
		public TableNameAnnotator(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.AnnotateTableName, dmeta, exceptions)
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
