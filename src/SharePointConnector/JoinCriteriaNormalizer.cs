namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to avoid ambiguous join over multiple tables since undesirable behavior will be
	/// produced for external DB especially like SAPBW and MDX Provider, where such join has been implicitly defaulted as CROSS JOIN instead of
	/// INNER JOIN " <br />
	/// e.g.1) Original<br />
	/// SELECT * FROM A JOIN B JOIN C ON A.C1 = C.C3 AND B.C2 = C.C3 <br />
	/// Normalized <br />
	/// SELECT * FROM A,B JOIN C ON A.C1 = C.C3 AND B.C2 = C.C3<br />
	/// Since SapBW MDX Provider produce CROSS JOIN(A,B) that is interpreted as UNION, where generally the table are scarsely relatevly to one another.<br />
	/// Following forms are alos employed.<br />
	/// e.g.2) Original<br />
	/// SELECT * FROM A JOIN B JOIN C JOINT D ON A.C1 = C.C3 AND B.C2 = C.C3 <br />
	/// Normalized <br />
	/// SELECT * FROM A,B JOIN C JOIN D ON A.C1 = C.C3 AND B.C2 = C.C3<br />
	/// e.g.3) Original<br />
	/// SELECT * FROM A JOIN B JOIN C JOIN D ON A.C1 = B.C3<br />
	/// Normalized <br />
	/// SELECT * FROM A,B JOIN C JOIN D ON A.C1 = B.C3<br />
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class JoinCriteriaNormalizer : Normalizer
	{
		/// <summary> Constructs JoinCriteriaNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public JoinCriteriaNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.CriteriaInJoin, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The visitor has no parent and adds its errors to the shared list.
			JoinCriteriaVisitor saec = new JoinCriteriaVisitor(null, E);
			// The cast relies on CanProcess having returned true through y.
			saec.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		/// <summary> Receives only if the statement is a query statement.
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
