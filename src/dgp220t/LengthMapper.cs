/*
 * Rewrites the scalar function LENGTH with one argument as CHAR_LENGTH(RTRIM(x)), keeping any
 * alias, so trailing spaces are not counted: 'ab  ' gives 2. Other argument counts are returned
 * unchanged.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class LengthMapper : ScalarFunctionMapper, IFunctionMapper
	{
		public SqlExpression lG(SqlColumn column)
		{
			SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
			if (parameters.Size() == 1)
			{
				// RTRIM reuses the original parameter collection as its argument list.
				SqlFormulaColumn item = new SqlFormulaColumn("RTRIM", parameters);
				SqlCollection<SqlExpression> sqlCollection = new SqlCollection<SqlExpression>(1);
				sqlCollection.Add(item);
				return ScalarFunctionMapper.CreateFormula("CHAR_LENGTH", sqlCollection, (SqlFormulaColumn)column);
			}
			return column;
		}

		public bool lc(SqlColumn column)
		{
			return ScalarFunctionMapper.IsFunction(LengthMapper.FunctionName, column);
		}

		private static readonly string FunctionName = "LENGTH";
	}
}
