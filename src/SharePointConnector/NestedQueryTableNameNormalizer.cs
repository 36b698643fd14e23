namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to append nested-query's table name to the column if the column has no qualifier.
	/// 
	/// </summary>
	internal sealed class NestedQueryTableNameNormalizer : Normalizer
	{
		/// <summary> Constructs NestedQueryTableNameNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public NestedQueryTableNameNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.AppendNestedQueryTableName, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			NestedTableVisitor ntne = new NestedTableVisitor(null, E);
			// The statement is passed without a cast, so the visitor gets the base statement type.
			ntne.Execute(stmt, k);
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			if (! y(stmt))
			{
				return false;
			}
			EvdeFen.Sql.SqlQueryStatement query = (EvdeFen.Sql.SqlQueryStatement) stmt;
			if (query is EvdeFen.Sql.SqlSelectStatement)
			{
				// A SELECT over exactly one source table is skipped; there is nothing nested to
				// qualify.
				if (query.GetTable().IsSourceTable() && ((EvdeFen.Sql.SqlSelectStatement) query).GetTables().Size() == 1)
				{
					return false;
				}
			}
			return true;
		}
	}
}
