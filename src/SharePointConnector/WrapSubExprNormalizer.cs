namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The step of WrapSubExpr. The syntax tree has no node for parentheses (SqlBuilder writes every
	/// operation and condition in them), so what a sub-expression is wrapped in is not said. No file of
	/// the first commit holds the rewrite, so it records a NotSupportedException in the list of errors
	/// and leaves the statement as it is.
	/// </summary>
	internal sealed class WrapSubExprNormalizer : Normalizer
	{
		public WrapSubExprNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.WrapSubExpr, dmeta, exceptions)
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
