namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of FullOuterJoin. The name says which joins it takes but not what it turns them into (a
	/// left join with a union of the unmatched right rows, or other joins), and the engine runs FULL
	/// OUTER JOIN as it is. No file of the first commit holds the rewrite, so it records a
	/// NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class FullOuterJoinNormalizer : Normalizer
	{
		public FullOuterJoinNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.FullOuterJoin, dmeta, exceptions)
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
