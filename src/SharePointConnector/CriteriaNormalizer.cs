namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to transform data into more standard order.<br />
	/// e.g.1) Original<br />
	/// ... WHERE 10 &lt; A.C1 <br />
	/// Normalized<br />
	/// ... WHERE A.C1 &gt; 10
	/// 
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class CriteriaNormalizer : Normalizer
	{
		/// <summary> Constructs CriteriaNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public CriteriaNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.Criteria, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The modifier rewrites comparisons through this parser.
			EvdeFen.Sql.SqlParser p = new EvdeFen.Sql.SqlParser(stmt);
			try
			{
				new CriteriaModifier().Modify(p);
			}
			catch (Exception e)
			{
				// The error is collected and normalization goes on with the next step.
				E.Add(e);
			}
		}

		/// <summary> Returns true if "stmt" is a query-stmt.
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
