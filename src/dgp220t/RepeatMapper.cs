/*
 * Rewrites REPEAT with exactly two arguments as REPLICATE over the same arguments, keeping any
 * alias. Other argument counts are returned unchanged, and lG expects only columns that lc
 * matched.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class RepeatMapper : ScalarFunctionMapper, IFunctionMapper
	{
		public SqlExpression lG(SqlColumn column)
		{
			SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
			if (parameters.Size() == 2)
			{
				return ScalarFunctionMapper.CreateFormula("REPLICATE", parameters, (SqlFormulaColumn)column);
			}
			return column;
		}

		public bool lc(SqlColumn column)
		{
			return ScalarFunctionMapper.IsFunction(RepeatMapper.FunctionName, column);
		}

		private static readonly string FunctionName = "REPEAT";
	}
}
