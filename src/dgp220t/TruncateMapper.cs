/*
 * Rewrites TRUNCATE with one or two arguments as TRUNC over the same arguments, keeping any alias.
 * Any other argument count is returned unchanged, and lG expects only columns that lc matched.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class TruncateMapper : ScalarFunctionMapper, IFunctionMapper
	{
		public SqlExpression lG(SqlColumn column)
		{
			SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
			if (parameters.Size() == 1 || parameters.Size() == 2)
			{
				return ScalarFunctionMapper.CreateFormula("TRUNC", parameters, (SqlFormulaColumn)column);
			}
			return column;
		}

		public bool lc(SqlColumn column)
		{
			return ScalarFunctionMapper.IsFunction(TruncateMapper.FunctionName, column);
		}

		private static readonly string FunctionName = "TRUNCATE";
	}
}
