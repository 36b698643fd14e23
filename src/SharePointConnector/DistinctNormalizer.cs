namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization class to put the distinct clause in the sub selectt in the case of the oracle distribution keys using "distinct" (afd).<br />
	/// e.g) "SELECT distinct cs.cust_nbr, count(distinct btt.billing_nbr) as charge_cnt FROM (SELECT cust_nbr, start_dt, end_dt, row_number() OVER (partition by cust_nbr order by start_dt ASC) row_cnt FROM cust_subscr_2011) cs INNER JOIN billing_addr_history_2011 btt ON cs.cust_nbr = btt.cust_nbr WHERE cs.start_dt &lt;= btt.history_dt AND cs.end_dt &gt;= btt.history_dt GROUP BY cs.cust_nbr ORDER BY 2 DESC, 1;"    
	///     -> "SELECT cs.cust_nbr, count(distinct btt.billing_nbr) as charge_cnt FROM (select distinct cust_nbr, start_dt, end_dt, row_number() OVER (partition by cust_nbr order by start_dt ASC) row_cnt FROM cust_subscr_2011) cs INNER JOIN billing_addr_history_2011 btt ON cs.cust_nbr = btt.cust_nbr WHERE cs.start_dt = btt.history_dt AND cs.end_dt = btt.history_dt GROUP BY cs.cust_nbr ORDER BY 2 DESC, 1;"
	/// </summary>
	internal sealed class DistinctNormalizer : Normalizer
	{
		/// <summary> Constructs DistinctNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public DistinctNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.Distinct, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The subquery visitor, with the added true argument, wraps the distinct visitor,
			// which in turn wraps the base distinct visitor.
			SubQueryVisitor jazn = new SubQueryVisitor(new DistinctVisitor(new DistinctBaseVisitor(null, E), E), E, true);
			jazn.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		/// <summary> Receives only if the distinct detector accepts the statement.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			// A new detector is made per call, so no result carries over from an earlier
			// statement.
			DistinctDetector distinctQueryResolver = new DistinctDetector();
			try
			{
				stmt.Accept(distinctQueryResolver);
			}
			catch (Exception e)
			{
				// If the detector throws, the error is recorded and its partial result is still
				// returned below.
				E.Add(e);
			}
			return distinctQueryResolver.v();
		}
	}
}
