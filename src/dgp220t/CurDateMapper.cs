/*
 * Rewrites the scalar function CURDATE called with no arguments as CURRENT_DATE, keeping any
 * alias. A call with arguments is returned unchanged, and lG expects only columns that lc matched.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class CurDateMapper : ScalarFunctionMapper, IFunctionMapper
	{
		public SqlExpression lG(SqlColumn column)
		{
			SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
			if (parameters.Size() == 0)
			{
				return ScalarFunctionMapper.CreateFormula("CURRENT_DATE", parameters, (SqlFormulaColumn)column);
			}
			return column;
		}

		public bool lc(SqlColumn column)
		{
			return ScalarFunctionMapper.IsFunction(CurDateMapper.FunctionName, column);
		}

		private static readonly string FunctionName = "CURDATE";
	}
}
