namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to assemble aka "normalize" the odd-formatted join to an ansi
	/// format using CROSS JOIN, NATURAL JOIN, INNTER JOIN or USING().
	/// <p>
	/// e.g.1) "SELECT * FROM A, B WERE A.C1 = B.C1" -&gt; "SELECT * FROM A CROSS JOIN B WERE A.C1 = B.C1"
	/// </p>
	/// <p>
	/// e.g.2) "SELECT * FROM A NATURAL, B WHERE A.C1 = B.C1" -&gt; "SELECT * FROM A NATURAL JOIN B WERE
	/// A.C1 = B.C1"
	/// </p>
	/// <p>
	/// e.g.3) "SELECT * FROM A CROSS, B WHERE A.C1 = B.C1" -&gt; "SELECT * FROM A CROSS JOIN B WHERE A.C1
	/// = B.C1"
	/// </p>
	/// <p>
	/// e.g.4) "SELECT * FROM A INNER, B WHERE A.C1 = B.C1" -&gt; "SELECT * FROM A INNER JOIN B WHERE A.C1
	/// = B.C" or "SELECT * FROM A INNER JOIN B USING(C1)"
	/// </p>
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class ImplicitJoinNormalizer : Normalizer
	{
		/// <summary> Constructs ImplicitJoinNormalizer.
		/// 
		/// </summary>
		/// <param name="option">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public ImplicitJoinNormalizer(EvdeFen.Sql.NormalizationOptions option, EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(option, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			JoinVisitor scm = null;
			// The option passed to the constructor decides which visitor chain runs.
			if (EvdeFen.Sql.NormalizationOptions.ImplicitCrossJoin == l)
			{
				scm = new JoinVisitor(null, E, EvdeFen.Sql.JoinType.CROSS);
			}
			else if (EvdeFen.Sql.NormalizationOptions.ImplicitNaturalJoin == l)
			{
				// For every type except CROSS, an inner-join visitor is chained after the join
				// visitor.
				scm = new JoinVisitor(new InnerJoinVisitor(null, E), E, EvdeFen.Sql.JoinType.NATURAL);
			}
			else if (EvdeFen.Sql.NormalizationOptions.ImplicitCommaJoin == l)
			{
				scm = new JoinVisitor(new InnerJoinVisitor(null, E), E, EvdeFen.Sql.JoinType.COMMA);
			}
			else if (EvdeFen.Sql.NormalizationOptions.ImplicitInnerJoin == l)
			{
				scm = new JoinVisitor(new InnerJoinVisitor(null, E), E, EvdeFen.Sql.JoinType.INNER);
			}
			if (scm == null)
			{
				// Any other option leaves the statement unchanged.
				return;
			}
			// The cast relies on CanProcess having accepted the statement through y.
			scm.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
