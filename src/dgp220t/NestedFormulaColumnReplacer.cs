/*
 * Swaps a reference to a derived table's computed column for the computed expression itself. hZ
 * picks out general columns that name an alias in the derived table's select list and belong to
 * that table or to no table. Fy finds that select item, rewrites it through kCq.m with a
 * NestedQueryColumnReplacer for the same table, and rebinds the result. The two replacers call
 * each other: this one handles formula items, and the other handles plain references inside them.
 */
using EvdeFen.Sql;
using dgp220t;

namespace dgp220t
{
	internal sealed class NestedFormulaColumnReplacer : kCi
	{
		public NestedFormulaColumnReplacer(SqlTable table)
		{
			this.table = table;
		}

		public bool hZ(SqlExpression expression, SqlExpression parent)
		{
			if (!(expression is SqlGeneralColumn))
			{
				return false;
			}
			SqlGeneralColumn sqlGeneralColumn = (SqlGeneralColumn)expression;
			// A column qualified with a different table's alias is left alone.
			if (sqlGeneralColumn.GetTable() != null && !StringUtil.wQ(sqlGeneralColumn.GetTable().GetAlias(), this.table.GetAlias()))
			{
				return false;
			}
			using (SqlCollectionEnum<SqlColumn> enumerator = this.table.GetQuery().GetColumns().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SqlColumn sqlColumn = enumerator.Current;
					if (StringUtil.wQ(sqlGeneralColumn.GetColumnName(), sqlColumn.GetAlias()))
					{
						return true;
					}
				}
			}
			return false;
		}

		public SqlExpression Fy(SqlExpression expression, SqlExpression parent)
		{
			if (!(expression is SqlGeneralColumn))
			{
				return expression;
			}
			SqlGeneralColumn sqlGeneralColumn = (SqlGeneralColumn)expression;
			SqlColumn sqlColumn = null;
			using (SqlCollectionEnum<SqlColumn> enumerator = this.table.GetQuery().GetColumns().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SqlColumn sqlColumn2 = enumerator.Current;
					if (StringUtil.wQ(sqlGeneralColumn.GetColumnName(), sqlColumn2.GetAlias()))
					{
						sqlColumn = sqlColumn2;
						break;
					}
				}
			}
			if (null == sqlColumn)
			{
				return expression;
			}
			SqlTable table;
			// With joins inside the derived query, the inner column's own table is kept; otherwise
			// the outer reference's table is used.
			if (this.table.GetQuery().GetJoins().Size() > 0)
			{
				table = sqlColumn.GetTable();
			}
			else
			{
				SqlGeneralColumn sqlGeneralColumn2 = (SqlGeneralColumn)expression;
				table = sqlGeneralColumn2.GetTable();
			}
			string alias = null;
			// Only a top-level reference keeps its alias; nested inside another expression, it
			// gets none.
			if (parent == null)
			{
				alias = sqlGeneralColumn.GetAlias();
			}
			return new kLt().d((SqlColumn)kCq.m(sqlColumn, null, new NestedQueryColumnReplacer(this.table))).e(table).B(alias).B();
		}

		private readonly SqlTable table;
	}
}
