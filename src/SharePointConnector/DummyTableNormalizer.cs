namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of DummyTable. The engine takes a SELECT without FROM and one from DUAL, DUMMY or
	/// SYS_DUMMY alike (SqlUtilities.IsNoTable), and nothing says whether the step adds a dummy table
	/// (and which name) or drops one. No file of the first commit holds the rewrite, so it records a
	/// NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class DummyTableNormalizer : Normalizer
	{
		public DummyTableNormalizer(IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.DummyTable, null, exceptions)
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
