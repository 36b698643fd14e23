/*
 * Rewrites the scalar function CHARACTER_LENGTH with one argument as CHAR_LENGTH over the same
 * argument list, keeping any alias. lc finds the call, and lG, which casts to SqlFormulaColumn
 * unchecked, must only see columns lc accepted.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class CharacterLengthMapper : ScalarFunctionMapper, IFunctionMapper
	{
		public SqlExpression lG(SqlColumn column)
		{
			SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
			if (parameters.Size() == 1)
			{
				return ScalarFunctionMapper.CreateFormula("CHAR_LENGTH", parameters, (SqlFormulaColumn)column);
			}
			return column;
		}

		public bool lc(SqlColumn column)
		{
			return ScalarFunctionMapper.IsFunction(CharacterLengthMapper.FunctionName, column);
		}

		private static readonly string FunctionName = "CHARACTER_LENGTH";
	}
}
