namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of FunctionSubstitute and CoreFunctionSubstitute. The substitution tables it is given
	/// (FunctionSubstitutions.k and .m) hold no entry, and nothing says whether an entry gives a
	/// function name or a template for the call. No file of the first commit holds the rewrite, so it
	/// records a NotSupportedException in the list of errors and leaves the statement as it is.
	/// </summary>
	internal sealed class FunctionSubstituteNormalizer : Normalizer
	{
		public FunctionSubstituteNormalizer(EvdeFen.Sql.NormalizationOptions option, EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions, IDictionary<string, string> substitutions) : base(option, dmeta, exceptions)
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
