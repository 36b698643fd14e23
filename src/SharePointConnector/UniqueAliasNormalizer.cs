namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to normalize alias to unique ones in a statement.
	/// <p>
	/// e.g.) "SELECT 1, a.C1 p, b.C1 AS p FROM TABLE1 a, TABLE1 a" -&gt; "SELECT 1, a.C1 p, b.C1 AS p1
	/// FROM TABLE1 a, TABLE1 a1"
	/// </p>
	/// <b> [Restriction] Each element will NOT be normalized if it is already unique in its scope.<br />
	/// In other words, consistency of the value corresponding to the element key is not checked. </b>
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class UniqueAliasNormalizer : Normalizer
	{
		/// <summary> Constructs UniqueAliasNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public UniqueAliasNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.UniqueAlias, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The visitor has no parent, so this step runs alone.
			UniqueAliasVisitor uae = new UniqueAliasVisitor(null, E);
			uae.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
