/*
 * Walks a parsed SQL condition tree and gathers every plain column reference it contains into one
 * flat list. CollectColumns starts at a condition node, and the private visitors then call each
 * other recursively. Conditions lead into expressions, expressions into subqueries and nested
 * conditions, and queries into their select list, WHERE criteria and FROM tables. Every visitor
 * appends to the same ObjectList. Only SqlGeneralColumn instances are stored; formula, subquery
 * and operation columns are unwrapped to reach the columns inside them. Duplicates are kept in
 * visit order, and null nodes or node types matched by no branch are skipped because no is-check
 * succeeds.
 */
using EvdeFen.Sql;
#pragma warning disable 419

namespace App.Licensing
{
    internal sealed class ColumnCollector
    {
        /// <summary>
        /// Returns a new list on each call; a null criteria gives an empty list.
        /// </summary>
        public static ObjectList<EvdeFen.Sql.SqlColumn> CollectColumns(EvdeFen.Sql.SqlConditionNode criteria)
        {
            ObjectList<EvdeFen.Sql.SqlColumn> columns = new ObjectList<EvdeFen.Sql.SqlColumn>();
            VisitCondition(columns, criteria);
            return columns;
        }

        /// <summary>
        /// The checks run top to bottom, so a column that matches an earlier wrapper branch is
        /// unwrapped rather than added directly. A column type matched by no branch is dropped.
        /// </summary>
        private static void AddColumn(ObjectList<EvdeFen.Sql.SqlColumn> c, EvdeFen.Sql.SqlColumn column)
        {
            if (column is EvdeFen.Sql.SqlFormulaColumn)
            {
                EvdeFen.Sql.SqlFormulaColumn formula = (EvdeFen.Sql.SqlFormulaColumn) column;
                foreach (EvdeFen.Sql.SqlExpression e in formula.GetParameters())
                {
                    VisitExpression(c, e);
                }
            }
            else if (column is EvdeFen.Sql.SqlSubQueryColumn || column is EvdeFen.Sql.SqlOperationColumn)
            {
                VisitExpression(c, column.GetExpr());
            }
            else if (column is EvdeFen.Sql.SqlGeneralColumn)
            {
                c.Add(column);
            }
        }

        /// <summary>
        /// Visits the table's own query first; VisitQuery ignores a null query. Only when the table
        /// has a join are the join condition and the joined table visited, recursing along the join
        /// chain, and the table-valued function arguments are read inside that same branch.
        /// </summary>
        private static void VisitTable(ObjectList<EvdeFen.Sql.SqlColumn> c, EvdeFen.Sql.SqlTable table)
        {
            VisitQuery(c, table.GetQuery());

            EvdeFen.Sql.SqlJoin join = table.GetJoin();
            if (join != null)
            {
                VisitCondition(c, join.GetCondition());
                VisitTable(c, join.GetTable());

                EvdeFen.Sql.SqlTableValueFunction tvf = table.GetTableValueFunction();
                if (tvf != null)
                {
                    foreach (EvdeFen.Sql.SqlExpression e in tvf.GetValues())
                    {
                        VisitExpression(c, e);
                    }
                }
            }
        }

        /// <summary>
        /// For a UNION, the left side is visited before the right side. For a plain SELECT, the
        /// order is select list, then WHERE criteria, then FROM tables, and this order decides the
        /// order of the returned columns.
        /// </summary>
        private static void VisitQuery(ObjectList<EvdeFen.Sql.SqlColumn> c, EvdeFen.Sql.SqlQueryStatement query)
        {
            if (query is EvdeFen.Sql.SqlSelectUnionStatement)
            {
                EvdeFen.Sql.SqlSelectUnionStatement union = (EvdeFen.Sql.SqlSelectUnionStatement) query;
                VisitQuery(c, union.GetLeft());
                VisitQuery(c, union.GetRight());
            }
            else if (query is EvdeFen.Sql.SqlSelectStatement)
            {
                EvdeFen.Sql.SqlSelectStatement select = (EvdeFen.Sql.SqlSelectStatement) query;

                foreach (EvdeFen.Sql.SqlColumn column in select.GetColumns())
                {
                    AddColumn(c, column);
                }

                VisitCondition(c, select.GetCriteria());

                foreach (EvdeFen.Sql.SqlTable table in select.GetTables())
                {
                    VisitTable(c, table);
                }
            }
        }

        /// <summary>
        /// Column expressions go through AddColumn so that wrapped columns are unwrapped. Operation
        /// expressions visit the left operand and then the right, and expression lists visit each
        /// item in order.
        /// </summary>
        private static void VisitExpression(ObjectList<EvdeFen.Sql.SqlColumn> c, EvdeFen.Sql.SqlExpression e)
        {
            if (e is EvdeFen.Sql.SqlColumn)
            {
                AddColumn(c, (EvdeFen.Sql.SqlColumn) e);
            }
            else if (e is EvdeFen.Sql.SqlSubQueryExpression)
            {
                SqlSubQueryExpression subQuery = (EvdeFen.Sql.SqlSubQueryExpression) e;
                VisitQuery(c, subQuery.GetQuery());
            }
            else if (e is EvdeFen.Sql.SqlOperationExpression)
            {
                EvdeFen.Sql.SqlOperationExpression operation = (EvdeFen.Sql.SqlOperationExpression) e;
                VisitExpression(c, operation.GetLeft());
                VisitExpression(c, operation.GetRight());
            }
            else if (e is EvdeFen.Sql.SqlConditionNode)
            {
                VisitCondition(c, (EvdeFen.Sql.SqlConditionNode) e);
            }
            else if (e is EvdeFen.Sql.SqlExpressionList)
            {
                EvdeFen.Sql.SqlExpressionList list = (EvdeFen.Sql.SqlExpressionList) e;
                foreach (EvdeFen.Sql.SqlExpression item in list.GetExprList())
                {
                    VisitExpression(c, item);
                }
            }
        }

        /// <summary>
        /// Only the condition kinds named below are followed; any other node, including null,
        /// contributes nothing.
        /// </summary>
        private static void VisitCondition(ObjectList<EvdeFen.Sql.SqlColumn> c, EvdeFen.Sql.SqlConditionNode node)
        {
            if (node is EvdeFen.Sql.SqlCondition)
            {
                EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition) node;
                VisitExpression(c, condition.GetLeft());
                VisitExpression(c, condition.GetRight());
            }
            else if (node is EvdeFen.Sql.SqlConditionNot)
            {
                EvdeFen.Sql.SqlConditionNot not = (EvdeFen.Sql.SqlConditionNot) node;
                VisitExpression(c, not.GetCondition());
            }
            else if (node is EvdeFen.Sql.SqlConditionExists)
            {
                EvdeFen.Sql.SqlConditionExists exists = (EvdeFen.Sql.SqlConditionExists) node;
                VisitQuery(c, exists.GetSubQuery());
            }
            else if (node is EvdeFen.Sql.SqlConditionInSelect)
            {
                EvdeFen.Sql.SqlConditionInSelect inSelect = (EvdeFen.Sql.SqlConditionInSelect) node;
                VisitExpression(c, inSelect.GetLeft());

                // A null right side is skipped. A non-null right side is cast to
                // SqlSubQueryExpression, and its inner query is visited.
                EvdeFen.Sql.SqlExpression expr = inSelect.GetRight();
                if (expr != null)
                {
                    VisitQuery(c, ((EvdeFen.Sql.SqlSubQueryExpression)expr).GetQuery());
                }
            }
            else if (node is EvdeFen.Sql.SqlCriteria)
            {
                EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria) node;
                // When criteria has no left operand, the right operand is not visited either, but
                // the escape expression still is.
                if (criteria.GetLeft() != null)
                {
                    VisitExpression(c, criteria.GetLeft());
                    // For the custom operator PREDICT TRUE, compared ignoring case, only the left
                    // operand is collected and the right one is not visited.
                    if (!PlatformFilter.EqualsIgnoreCase("PREDICT TRUE", criteria.GetCustomOp()))
                    {
                        VisitExpression(c, criteria.GetRight());
                    }
                }
                // A null escape expression falls through every check in VisitExpression and adds
                // nothing.
                VisitExpression(c, criteria.GetEscape());
            }
        }
    }
}
