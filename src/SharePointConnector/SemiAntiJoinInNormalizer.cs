namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of SemiAntiJoinIN. JoinType has LEFT_SEMI and LEFT_ANTI, but nothing says which IN
	/// (SELECT ...) forms become such a join, how the sub-query's own WHERE and NULLs of NOT IN are
	/// kept, and SqlBuilder writes those joins as INNER JOIN, which gives other rows. No file of the
	/// first commit holds the rewrite, so it records a NotSupportedException in the list of errors and
	/// leaves the statement as it is.
	/// </summary>
	internal sealed class SemiAntiJoinInNormalizer : Normalizer
	{
		public SemiAntiJoinInNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.SemiAntiJoinIN, dmeta, exceptions)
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
