namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to substitute constant expression for column.
	/// <p>
	/// e.g.1) "SELECT 'STR' c1, 0 c2, 0 c3, c5" -&gt; "SELECT 'STR', 0, 0, c5"
	/// </p>
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class ConstantColumnNormalizer : Normalizer
	{
		/// <summary> Constructs ConstantColumnNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public ConstantColumnNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ConstantColumn, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// Constant-column rewriting runs through one visitor with no parent.
			ConstantColumnVisitor cce = new ConstantColumnVisitor(null, E);
			// The cast is valid only because CanProcess requires y.
			cce.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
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
