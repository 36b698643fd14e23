namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to normalize COUNT(DISTINCT "*") into COUNT(DISTINCT i) to avoid its parse error.
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class CountDistinctNormalizer : Normalizer
	{
		/// <summary> Constructs CountDistinctNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public CountDistinctNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.Count_Distinct, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The visitor has no parent, so only the COUNT(DISTINCT) rewrite runs.
			CountDistinctVisitor rde = new CountDistinctVisitor(null, E);
			// The cast assumes the statement is a query, which CanProcess checks.
			rde.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		/// <summary> Receives only if specified statement is QueryStatement.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
