/*
 * Provides shared helpers for the function mappers: IsFunction matches a scalar function call by
 * name, and CreateFormula builds the replacement call, carrying over the original's alias.
 */
using System;
using EvdeFen.Sql;

namespace dgp220t
{
	internal abstract class ScalarFunctionMapper
	{
		protected internal static bool IsFunction(string name, SqlColumn column)
		{
			// The first two characters of the column name are skipped and the rest is trimmed, so
			// only the remaining text is compared with name through StringUtil.wQ.
			return column is SqlFormulaColumn && ((SqlFormulaColumn)column).IsScalarFunction() && StringUtil.wQ(column.GetColumnName().Substring(2).Trim(), name);
		}

		protected internal static SqlFormulaColumn CreateFormula(string name, SqlCollection<SqlExpression> parameters, SqlFormulaColumn original)
		{
			// An alias on the original is carried over so the select list keeps its output name;
			// without one, the new column has none.
			if (original.HasAlias())
			{
				return ScalarFunctionMapper.NewFormulaColumn(name, original.GetAlias(), parameters);
			}
			return ScalarFunctionMapper.NewFormulaColumn(name, null, parameters);
		}

		protected internal static SqlFormulaColumn NewFormulaColumn(string name, string alias, SqlCollection<SqlExpression> parameters)
		{
			if (alias != null)
			{
				return new SqlFormulaColumn(name, alias, parameters);
			}
			return new SqlFormulaColumn(name, parameters);
		}

		/// <summary>
		/// Number literal expressions, each held as a single static instance that every user
		/// shares.
		/// </summary>
		public static readonly SqlValueExpression Thousand = new SqlValueExpression(SqlValueType.NUMBER, "1000");

		public static readonly SqlValueExpression Million = new SqlValueExpression(SqlValueType.NUMBER, "1000000");

		public static readonly SqlValueExpression Sixty = new SqlValueExpression(SqlValueType.NUMBER, "60");

		public static readonly SqlValueExpression ThreeThousandSixHundred = new SqlValueExpression(SqlValueType.NUMBER, "3600");

		public static readonly SqlValueExpression Seven = new SqlValueExpression(SqlValueType.NUMBER, "7");

		public static readonly SqlValueExpression Four = new SqlValueExpression(SqlValueType.NUMBER, "4");

		public static readonly SqlValueExpression Ten = new SqlValueExpression(SqlValueType.NUMBER, "10");

		public static readonly SqlValueExpression Two = new SqlValueExpression(SqlValueType.NUMBER, "2");
	}
}
