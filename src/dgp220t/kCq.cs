using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Tree rewriting helpers of the passes.
	/// </summary>
	internal static class kCq
	{
		/// <summary>
		/// The expression with every part the replacer takes replaced, looking into function
		/// arguments.
		/// </summary>
		public static SqlExpression m(SqlExpression expression, SqlExpression parent, kCi replacer)
		{
			if (replacer.hZ(expression, parent))
			{
				return replacer.Fy(expression, parent);
			}
			SqlFormulaColumn formula = expression as SqlFormulaColumn;
			if (formula == null)
			{
				return expression;
			}
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			foreach (SqlExpression argument in formula.GetParameters())
			{
				arguments.Add(m(argument, formula, replacer));
			}
			return new SqlFormulaColumn(formula.GetColumnName(), formula.GetAlias(), arguments, formula.HasAlias(), null);
		}

		/// <summary>
		/// The table chain with one join replaced by another.
		/// </summary>
		public static SqlTable f(SqlTable table, SqlJoin old, SqlJoin replacement)
		{
			if (table == null)
			{
				return null;
			}
			if (ReferenceEquals(table.GetJoin(), old))
			{
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), replacement);
			}
			if (table.GetJoin() == null)
			{
				return table;
			}
			SqlJoin join = table.GetJoin();
			SqlJoin rebuilt = new SqlJoin(join.GetJoinType(), f(join.GetTable(), old, replacement), join.GetCondition(), join.IsEach(), join.HasOuter());
			return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), rebuilt);
		}
	}
}
