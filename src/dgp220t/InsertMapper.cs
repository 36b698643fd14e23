/*
 * Rewrites INSERT(s, start, len, r) with exactly four arguments as a CONCAT of the part before
 * start, the replacement r and the part after the replaced span, keeping any alias. Other argument
 * counts are returned unchanged.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class InsertMapper : ScalarFunctionMapper, IFunctionMapper
	{
		public SqlExpression lG(SqlColumn column)
		{
			SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
			// For example, INSERT('abcdef', 3, 2, 'XY') becomes CONCAT(SUBSTRING('abcdef', 1, 3 -
			// 1), 'XY', SUBSTRING('abcdef', 3 + 2)), which gives 'ab' + 'XY' + 'ef' = 'abXYef'.
			if (parameters.Size() == 4)
			{
				SqlExpression sqlExpression = parameters.Get(0);
				SqlExpression sqlExpression2 = parameters.Get(1);
				SqlExpression sqlExpression3 = parameters.Get(2);
				SqlExpression sqlExpression4 = parameters.Get(3);
				SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>(3);
				sqlCollection.Add(sqlExpression);
				sqlCollection.Add(new SqlValueExpression(SqlValueType.NUMBER, "1"));
				sqlCollection.Add(new SqlOperationExpression(SqlOperationType.MINUS, sqlExpression2, new SqlValueExpression(SqlValueType.NUMBER, "1")));
				SqlFormulaColumn expr = new SqlFormulaColumn("SUBSTRING", sqlCollection);
				SqlCollection<SqlExpression> sqlCollection2 = new SqlCollection<SqlExpression>(2);
				// The same s and start expression objects are placed in both SUBSTRING calls.
				sqlCollection2.Add(sqlExpression);
				sqlCollection2.Add(new SqlOperationExpression(SqlOperationType.PLUS, sqlExpression2, sqlExpression3));
				SqlFormulaColumn expr2 = new SqlFormulaColumn("SUBSTRING", sqlCollection2);
				SqlCollection<SqlExpression> sqlCollection3 = new SqlCollection<SqlExpression>(3);
				sqlCollection3.Add(expr);
				sqlCollection3.Add(sqlExpression4);
				sqlCollection3.Add(expr2);
				return ScalarFunctionMapper.CreateFormula("CONCAT", sqlCollection3, (SqlFormulaColumn)column);
			}
			return column;
		}

		public bool lc(SqlColumn column)
		{
			return ScalarFunctionMapper.IsFunction(InsertMapper.FunctionName, column);
		}

		private static readonly string FunctionName = "INSERT";
	}
}
