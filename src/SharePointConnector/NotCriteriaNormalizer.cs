namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to invert the operator to equivalent one from "NOT".
	/// <p>
	/// e.g.1) "WHERE NOT A.C1 &lt; 10" -&gt; "WHERE A.C1 &gt;= 10"<br />
	/// e.g.2) "(NOT (A.C1 = 10))" -&gt; "(A.C1 &lt;&gt; 10)"<br />
	/// e.g.3) "(NOT (A.C1=10) AND A.C2=10)" -&gt; "(A.C1&lt;&gt;10 AND A.C2=10)"<br />
	/// </p>
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class NotCriteriaNormalizer : Normalizer
	{
		/// <summary> Constructs NotCriteriaNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public NotCriteriaNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.CriteriaWithNot, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The parser wraps the statement so the modifier can rewrite its criteria.
			EvdeFen.Sql.SqlParser p = new EvdeFen.Sql.SqlParser(stmt);
			try
			{
				// A failure is recorded and swallowed here, so the pipeline goes on to the next
				// step.
				new NotCriteriaModifier().Modify(p);
			}
			catch (Exception e)
			{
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
