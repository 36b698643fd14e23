namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to swap the left and right columns with the operator being inverted
	/// to the corresponding one of it, providing the column being placed on the right side contains a
	/// arithmetric formula. e.g.1) Original<br />
	/// ... WHERE ? &lt; B.C1 + 10 <br />
	/// Normalized<br />
	/// ... WHERE B.C1 + 10&gt; ?
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class OperationExpressionNormalizer : Normalizer
	{
		/// <summary> Constructs OperationExpressionNormalizer.
		/// 
		/// </summary>
		/// <param name="dmeta">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public OperationExpressionNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.OperationExpression, dmeta, exceptions)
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
				// Runs through the parser; any failure is added to the list and does not reach the
				// pipeline.
				new OperationModifier().Modify(new EvdeFen.Sql.SqlParser(stmt));
			}
			catch (Exception e)
			{
				E.Add(e);
			}
		}

		/// <summary> Receives only if specified statement is a query statement or an update statement.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			// Unlike most steps, this one also accepts update statements, not just query
			// statements.
			return ((stmt is EvdeFen.Sql.SqlQueryStatement) || (stmt is EvdeFen.Sql.SqlUpdateStatement));
		}
	}
}
