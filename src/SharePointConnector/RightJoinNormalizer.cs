namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to swap the table positions from RIGHT JOIN to LEFT JOIN,
	/// providing that it is a RIGHT JOIN.
	/// <p>
	/// e.g.1) Original<br />
	/// FROM A RIGHT JOIN B ON A.C1 = B.C1<br />
	/// Normalized<br />
	/// FROM B LEFT JOIN A ON B.C1 = A.C1
	/// </p>
	/// </summary>
	internal sealed class RightJoinNormalizer : Normalizer
	{
		/// <summary> Constructs RightJoinNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public RightJoinNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.RightJoin, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The visitor has no parent, so only the right-join rewrite runs.
			RightJoinVisitor rightJoin = new RightJoinVisitor(null, E);
			rightJoin.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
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
