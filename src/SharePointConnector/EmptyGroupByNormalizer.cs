namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to remove empty group-by clause from the specified statement.
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class EmptyGroupByNormalizer : Normalizer
	{
		/// <summary> Constructs EmptyGroupByNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public EmptyGroupByNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.EmptyGroupBy, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// The statement is passed without a cast, like the other visitor steps that take the
			// base type.
			new EmptyGroupByVisitor(null, E).Execute(stmt, k);
		}

		/// <summary> Returns true if the specified query statement has an empty group-by clause.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			// Only an empty GROUP BY is handed to the visitor; a null or non-empty
			// GROUP BY is skipped.
			return y(stmt) && ((EvdeFen.Sql.SqlQueryStatement) stmt).GetGroupBy() != null && ((EvdeFen.Sql.SqlQueryStatement) stmt).GetGroupBy().Size() == 0;
		}
	}
}
