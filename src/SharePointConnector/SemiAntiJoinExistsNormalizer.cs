namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of SemiAntiJoinEXISTS. JoinType has LEFT_SEMI and LEFT_ANTI, but nothing says which
	/// EXISTS (SELECT ...) forms become such a join or how the correlation becomes its ON condition,
	/// and SqlBuilder writes those joins as INNER JOIN, which gives other rows. No file of the first
	/// commit holds the rewrite, so it records a NotSupportedException in the list of errors and leaves
	/// the statement as it is.
	/// </summary>
	internal sealed class SemiAntiJoinExistsNormalizer : Normalizer
	{
		public SemiAntiJoinExistsNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.SemiAntiJoinEXISTS, dmeta, exceptions)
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
