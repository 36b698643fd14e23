namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to normalize "IN" predicate &amp;
	/// "NOT IN" predicate. There is case where the condition is always TRUE like "1 NOT IN
	/// (null)". Such predicate return NULL and it may cause some problems. To avoid this, the
	/// normalization class returns FALSE in the such case.
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class CaseToNotInNormalizer : Normalizer
	{
		/// <summary> Constructs CaseToNotInNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public CaseToNotInNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ReplaceCaseWithNotIn, dmeta, exceptions)
		{
		}

		/// <summary> Executes the replacement CaseToNotInModifier for the statement.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The parser wraps the statement for the IN and NOT IN rewrite that follows.
			EvdeFen.Sql.SqlParser p = new EvdeFen.Sql.SqlParser(stmt);
			try
			{
				new CaseToNotInModifier().Modify(p);
			}
			catch (Exception e)
			{
				// The error is collected rather than thrown, so later steps still run on the
				// statement as it stood before the failure.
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
