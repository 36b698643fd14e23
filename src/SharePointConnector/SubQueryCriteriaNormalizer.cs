namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to normalize subquery that may have differences of
	/// semantics caused by that it returns a NULL value when it matches none tuple. <br />
	/// e.g.1) Original<br />
	/// ... WHERE FUNCTION(SELECT 1) &lt; 10 <br />
	/// Normalized<br />
	/// ... WHERE NVL(FUNCTION(SELECT 1), 0) &lt; 10
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class SubQueryCriteriaNormalizer : Normalizer
	{
		/// <summary> Constructs SubQueryCriteriaNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public SubQueryCriteriaNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.CriteriaWithSubQuery, dmeta, exceptions)
		{
		}

		/// <summary> Execute the specific action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The visitor gets its own option and no parent, so only this rewrite runs.
			SubQueryCriteriaVisitor mce = new SubQueryCriteriaVisitor(EvdeFen.Sql.NormalizationOptions.CriteriaWithSubQuery, null, E);
			// The cast assumes CanProcess has already accepted the statement through y.
			mce.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		/// <summary> Receives only if this stmt is select or union node.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// 
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
