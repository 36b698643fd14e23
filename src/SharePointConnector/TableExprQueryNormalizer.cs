namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class to Pull Up a subquery that has a non-Table type
	/// subquery though "TableExpr" element.
	/// e.g.1) Original <br />
	/// SELECT * FROM (select t1.col1, t1.col2 from (select * from t1 join t2 on t1.col1=t2.col2)) <br />
	/// Normalized <br />
	/// SELECT * FROM (select * from t1 join t2 on t1.col1=t2.col2)<br />
	/// e.g.2) Original <br />
	/// SELECT * FROM (select t1.col1, t1.col2 from (select * from t1)) <br />
	/// Normalized <br />
	/// SELECT * FROM (select * from t1) <br />
	/// 
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class TableExprQueryNormalizer : Normalizer
	{
		/// <summary> Constructs TableExprQueryNormalizer.
		/// 
		/// </summary>
		/// <param name="option">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public TableExprQueryNormalizer(EvdeFen.Sql.NormalizationOptions option, EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(option, dmeta, exceptions)
		{
		}

		/// <summary> Executes the specified action.
		/// 
		/// </summary>
		/// <param name="stmt">
		/// </param>
		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			// Three visitors are chained: table aliases, then subqueries, then table queries, and
			// all report to one error list.
			TableAliasVisitor tte = new TableAliasVisitor(new SubQueryVisitor(new TableQueryVisitor(null, E), E), E);
			// Any pulled-up subquery changes the statement tree in place.
			tte.Execute((EvdeFen.Sql.SqlQueryStatement) stmt, k);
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
