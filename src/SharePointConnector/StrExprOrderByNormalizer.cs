namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of StrExprOrderBy. The name says the step is about string expressions in ORDER BY but
	/// not what it makes of them. No file of the first commit holds the rewrite, so it records a
	/// NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class StrExprOrderByNormalizer : Normalizer
	{
		public StrExprOrderByNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.StrExprOrderBy, dmeta, exceptions)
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
