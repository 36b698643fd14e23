/*
 * A SQL visitor that rewrites a parsed query in two ways before the base rewriter handles it. Each
 * table, and each general column whose table maps to a different object, is replaced through
 * SqlTableMapper.qE using the mode given at construction. Every INDEXOF formula, whether a select
 * column or inside an expression, becomes INSTR with the same parameters, alias and OVER clause,
 * minus 1, so INDEXOF(Title, 'x') is emitted as INSTR(Title, 'x') - 1.
 */
namespace SharePointConnector
{
    /// <summary>
    ///  Visitor that maps the tables of a query and rewrites INDEXOF calls as INSTR minus one.
    /// </summary>
    internal class IndexOfRewriter : SqlRewriterBase
    {
        /// <summary>
        /// Passed unchanged to every SqlTableMapper.qE call.
        /// </summary>
        private int mode = -1;
        public IndexOfRewriter(SqlTableMapper mapper, int mode, bool firstOption, bool secondOption)
            : base(mapper, firstOption, secondOption)
        {
            this.mode = mode;
        }

        protected override global::EvdeFen.Sql.SqlColumn Visit(global::EvdeFen.Sql.SqlColumn column)
        {
            if ((column is global::EvdeFen.Sql.SqlGeneralColumn) && (column.GetTable() != null))
            {
                global::EvdeFen.Sql.SqlTable mapped = SqlTableMapper.qE(column.GetTable(), this.mode);
                // Reference comparison: when qE returns the same instance, the column is left as
                // it is.
                if ((object)mapped != (object)column.GetTable())
                {
                    // The rebuilt column keeps its kind, name, alias and value expression; only
                    // the table changes.
                    if (column is global::EvdeFen.Sql.SqlWildcardColumn)
                    {
                        column = new global::EvdeFen.Sql.SqlWildcardColumn(mapped);
                    }
                    else if (column.HasAlias())
                    {
                        column = new global::EvdeFen.Sql.SqlGeneralColumn(mapped, column.GetColumnName(), column.GetAlias(), column.GetValueExpr());
                    }
                    else
                    {
                        column = new global::EvdeFen.Sql.SqlGeneralColumn(mapped, column.GetColumnName(), column.GetValueExpr());
                    }
                }
            }
            else if (column is global::EvdeFen.Sql.SqlFormulaColumn)
            {
                global::EvdeFen.Sql.SqlFormulaColumn formula = (global::EvdeFen.Sql.SqlFormulaColumn)column;
                // The replacement is returned directly instead of going through base.Visit, so
                // this rewriter does not visit the INSTR parameters.
                if (AttributeMatcher.gh(formula.GetColumnName(), "INDEXOF"))
                {
                    var instr = new global::EvdeFen.Sql.SqlFormulaColumn("INSTR", formula.GetAlias(), formula.GetParameters(), formula.HasAlias(), formula.GetOverClause());
                    return new global::EvdeFen.Sql.SqlOperationColumn(new global::EvdeFen.Sql.SqlOperationExpression(global::EvdeFen.Sql.SqlOperationType.MINUS, instr, new global::EvdeFen.Sql.SqlValueExpression(global::EvdeFen.Sql.SqlValueType.NUMBER, "1")));
                }
            }

            return base.Visit(column);
        }

        protected override global::EvdeFen.Sql.SqlTable Visit(global::EvdeFen.Sql.SqlTable table)
        {
            // When the mapped table is a different object, it is what the base visitor walks.
            global::EvdeFen.Sql.SqlTable mapped = SqlTableMapper.qE(table, this.mode);
            if ((object)mapped != (object)table)
            {
                return base.Visit(mapped);
            }

            return base.Visit(table);
        }

        protected override global::EvdeFen.Sql.SqlExpression Visit(global::EvdeFen.Sql.SqlExpression expression)
        {
            // The same INDEXOF rewrite as for select columns, but producing a bare operation
            // expression for places where an expression rather than a column is expected.
            if (expression is global::EvdeFen.Sql.SqlFormulaColumn)
            {
                global::EvdeFen.Sql.SqlFormulaColumn formula = (global::EvdeFen.Sql.SqlFormulaColumn)expression;
                if (AttributeMatcher.gh(formula.GetColumnName(), "INDEXOF"))
                {
                    global::EvdeFen.Sql.SqlFormulaColumn instr = new global::EvdeFen.Sql.SqlFormulaColumn("INSTR", formula.GetAlias(), formula.GetParameters(), formula.HasAlias(), formula.GetOverClause());
                    return new global::EvdeFen.Sql.SqlOperationExpression(global::EvdeFen.Sql.SqlOperationType.MINUS, instr, new global::EvdeFen.Sql.SqlValueExpression(global::EvdeFen.Sql.SqlValueType.NUMBER, "1"));
                }
            }

            return base.Visit(expression);
        }
    }
}
