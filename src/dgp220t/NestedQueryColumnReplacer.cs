/*
 * Rewrites column references into a derived table so that they point at that table's alias, and
 * hands references to computed select items over to a NestedFormulaColumnReplacer.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class NestedQueryColumnReplacer : kCi
	{
		public NestedQueryColumnReplacer(SqlTable table)
		{
			this.table = table;
		}

		public bool hZ(SqlExpression expression, SqlExpression parent)
		{
			// Only general columns are accepted, except a star whose parent formula passes
			// StringUtil.wQ with "COUNT"; such a star is kept as it is.
			return (!(expression is SqlWildcardColumn) || !(parent is SqlFormulaColumn) || !StringUtil.wQ("COUNT", ((SqlFormulaColumn)parent).GetColumnName())) && expression is SqlGeneralColumn;
		}

		public SqlExpression Fy(SqlExpression expression, SqlExpression parent)
		{
			// A derived query with joins leaves the reference unchanged.
			if (this.table.GetQuery().GetJoins().Size() > 0)
			{
				return expression;
			}
			SqlGeneralColumn sqlGeneralColumn = (SqlGeneralColumn)expression;
			// Inside another expression, the reference is only rebound to the derived table's
			// alias.
			if (parent != null)
			{
				return new kLt().d(expression).e(new SqlTable(this.table.GetAlias())).B();
			}
			using (SqlCollectionEnum<SqlColumn> enumerator = this.table.GetQuery().GetColumns().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SqlColumn sqlColumn = enumerator.Current;
					if (StringUtil.wQ(sqlGeneralColumn.GetAlias(), sqlColumn.GetAlias()))
					{
						if (sqlColumn is SqlFormulaColumn)
						{
							// Created on first use and then reused by this replacer.
							if (this.formulaReplacer == null)
							{
								this.formulaReplacer = new NestedFormulaColumnReplacer(this.table);
							}
							return kCq.m(expression, parent, this.formulaReplacer);
						}
						return new kLt().d(sqlColumn).e(new SqlTable(this.table.GetAlias())).B();
					}
				}
			}
			// With no matching select item, the reference is still rebound to the alias.
			return new kLt().d(expression).e(new SqlTable(this.table.GetAlias())).B();
		}

		private readonly SqlTable table;

		private NestedFormulaColumnReplacer formulaReplacer;
	}
}
