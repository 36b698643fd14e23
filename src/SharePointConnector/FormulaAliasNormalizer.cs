namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to normalize the aliases of formula columns.
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class FormulaAliasNormalizer : Normalizer
	{
		/// <summary> Constructs FormulaAliasNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public FormulaAliasNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.FormulaAlias, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				// Errors from the modifier are recorded in the list and never thrown.
				new FormulaAliasModifier().Modify(new EvdeFen.Sql.SqlParser(stmt));
			}
			catch (Exception e)
			{
				E.Add(e);
			}
		}

		/// <summary> Receives only query statements that have columns.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			if (!(stmt is EvdeFen.Sql.SqlQueryStatement))
			{
				return false;
			}
			// A query with no columns is skipped, since there are no aliases to rename.
			return stmt.GetColumns().Size() != 0;
		}
	}
}
