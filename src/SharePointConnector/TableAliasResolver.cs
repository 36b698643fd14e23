namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to qualify in formulas column names and table names, and sets the qualified name
	/// to the column name
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class TableAliasResolver : Normalizer
	{
		public TableAliasResolver(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ResolveTableAlias, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// A single visitor with no parent handles the alias resolution.
			new TableAliasVisitor(null, E).Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}
	}
}
