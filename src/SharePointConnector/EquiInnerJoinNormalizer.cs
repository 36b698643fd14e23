namespace SharePointConnector
{
    using System;
    using System.Collections.Generic;

    /// <summary> A normalization element class to normalize queries with criteria having multiple equi-join conditions.<br />
    /// e.g.1) Original<br />
    /// SELECT * FROM A JOIN B ON A.C1 = B.C2 WHERE A.C3 &gt; B.C3 + 10 <br />
    /// Normalized<br />
    /// SELECT * FROM A JOIN B ON A.C1 = B.C2 WHERE (A.C3 &gt; B.C3 + 10) AND (A.C1 IS NOT NULL AND B.C1 IS NOT NULL)<br />
    /// e.g.2) Original<br />
    /// SELECT * FROM A JOIN B ON A.C1 = B.C2 WHERE NOT (A.C3 &gt; B.C3 + 10) <br />
    /// Normalized<br />
    /// SELECT * FROM A JOIN B ON A.C1 = B.C2 WHERE NOT ((A.C3 &gt; B.C3 + 10) AND (A.C1 IS NOT NULL AND B.C1 IS NOT NULL))<br />
    /// 
    /// 
    /// </summary>
    /// <seealso cref="NormalizationOption">
    /// 
    /// </seealso>
    internal sealed class EquiInnerJoinNormalizer : Normalizer
	{
		/// <summary> Constructs EquiInnerJoinNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public EquiInnerJoinNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.EquiInnerJoin, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// This uses the same inner-join visitor that the implicit-join step chains after its
			// join visitor.
			InnerJoinVisitor rjoin = new InnerJoinVisitor(null, E);
			// The cast is valid only for statements that CanProcess accepts through y.
			rjoin.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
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
