/*
 * A SQL tree visitor that replaces each table with the table lWQ.oQ returns for the stored option,
 * and rebuilds column references so they point to the replacement. It also rewrites INDEXOF
 * formula calls as INSTR(...) minus 1, both where they appear as select columns and where they
 * appear as expressions.
 */
using EvdeFen.Sql;
using CData.Data.CData.Excel;
using CData.Xls.Xls;
using CData.Xls;

namespace rxo220k {
	internal class QueryRewriter : lWE {
		private int tableOption = -1;
		public QueryRewriter(lWQ builder, int option, bool first, bool second) : base(builder, first, second) {
			this.tableOption = option;
		}
		protected override SqlColumn Visit(SqlColumn column) {
			if (column is SqlGeneralColumn && column.GetTable() != null) {
				SqlTable table = lWQ.oQ(column.GetTable(), this.tableOption);
				// A column is rebuilt only when the table object changed, and the rebuild keeps
				// its wildcard form, alias and value expression.
				if (table != column.GetTable()) {
					if (column is SqlWildcardColumn) {
						column = new SqlWildcardColumn(table);
					} else if (column.HasAlias()) {
						column = new SqlGeneralColumn(table, column.GetColumnName(), column.GetAlias(), column.GetValueExpr());
					} else {
						column = new SqlGeneralColumn(table, column.GetColumnName(), column.GetValueExpr());
					}
				}
			} else if (column is SqlFormulaColumn) {
				SqlFormulaColumn formula = (SqlFormulaColumn) column;
				// INSTR takes the same parameters, alias and over clause. The new operation column
				// is returned without passing through base.Visit, so its parameters are not
				// visited further.
				if (Util.Ep(formula.GetColumnName(), "INDEXOF")) {
					SqlFormulaColumn instr = new SqlFormulaColumn("INSTR", formula.GetAlias(), formula.GetParameters(), formula.HasAlias(), formula.GetOverClause());
					return new SqlOperationColumn(new SqlOperationExpression(SqlOperationType.MINUS, instr, new SqlValueExpression(SqlValueType.NUMBER, "1")));
				}
			}
			return base.Visit(column);
		}
		protected override SqlTable Visit(SqlTable table) {
			SqlTable mapped = lWQ.oQ(table, this.tableOption);
			if (mapped != table) {
				return base.Visit(mapped);
			}
			return base.Visit(table);
		}
		protected override SqlExpression Visit(SqlExpression expression) {
			if (expression is SqlFormulaColumn) {
				SqlFormulaColumn formula = (SqlFormulaColumn) expression;
				// The same INDEXOF rewrite, for formulas reached as general expressions.
				if (Util.Ep(formula.GetColumnName(), "INDEXOF")) {
					SqlFormulaColumn instr = new SqlFormulaColumn("INSTR", formula.GetAlias(), formula.GetParameters(), formula.HasAlias(), formula.GetOverClause());
					return new SqlOperationExpression(SqlOperationType.MINUS, instr, new SqlValueExpression(SqlValueType.NUMBER, "1"));
				}
			}
			return base.Visit(expression);
		}
	}
}
