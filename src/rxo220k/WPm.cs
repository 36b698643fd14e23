/*
 * Provides helpers for cross-apply table-valued functions. y, u and e read the function's
 * arguments at positions 0, 1 and 2; u and e require constant expressions and evaluate them to a
 * string and an int. H rewrites a query so it can run without the cross apply. It clones the
 * statement, strips the cross apply and every column and condition that refers to its declared
 * columns, and records how many select columns remain in b[0]. It then appends the first argument
 * of each chained cross apply as an extra column aliased __ca__1, __ca__2 and so on.
 */
using System;
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WPm
	{
		public static SqlExpression y(SqlCrossApply a)
		{
			return t(a, 0);
		}
		
		public static string u(SqlCrossApply a)
		{
			// A missing argument gives null so callers can apply their own default; a present but
			// non-constant one throws.
			SqlExpression x = t(a, 1);
			if (x != null)
			{
				if (!x.IsEvaluatable())
				{
					throw aSI.w("SqlException", "Argument '{0}' to table-valued function '{1}' must be a constant expression.", new object[] { "RootPath", N(a) });
				}
				return x.Evaluate().GetValueAsString("");
			}
			else
			{
				return null;
			}
		}
		
		public static int e(SqlCrossApply a)
		{
			SqlExpression x = t(a, 2);
			if (x != null)
			{
				if (!x.IsEvaluatable())
				{
					throw aSI.w("SqlException", "Argument '{0}' to table-valued function '{1}' must be a constant expression.", new object[] { "Flags", N(a) });
				}
				return x.Evaluate().GetValueAsInt(0);
			}
			else
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Returns null when the function has b or fewer parameters, so asking for index 2 on a
		/// two-argument call gives null rather than failing.
		/// </summary>
		public static SqlExpression t(SqlCrossApply a, int b)
		{
			SqlFormulaColumn x = a.GetTableValuedFunction();
			if (x.GetParameters().Size() > b)
			{
				return x.GetParameters().Get(b);
			}
			else
			{
				return null;
			}
		}
		
		public static string N(SqlCrossApply a)
		{
			return a.GetTableValuedFunction().GetFullName();
		}
		
		public static SQLQuery H(SQLQuery a, int[] b)
		{
			SqlParser modified = (SqlParser)a.GetQuery().Clone();
			new CrossApplyRemover().Modify(modified);
			// Counted after removal and before the extra columns are appended: for SELECT a, b
			// with two cross applies, b[0] is 2 and the appended columns sit at indexes 2 and 3.
			b[0] = modified.GetSelect().GetColumns().Size();
			// The cross-apply chain is read from the original query, because the clone no longer
			// carries it.
			modified = f(a.GetQuery(), modified);
			SQLQuery rq = new SQLQuery(modified, a.GetCommandType(), null, a.GetBatchId());
			rq.SetSettings(a.GetSettings());
			return rq;
		}
		
		private static SqlParser f(SqlParser a, SqlParser b)
		{
			SqlQueryStatement sqlSelect = b.GetSelect();
			SqlCrossApply caa = a.GetSelect().GetTable().GetCrossApply();
			SqlCollection<SqlColumn> sortedColumns = sqlSelect.GetColumns();
			int i = 0;
			// Follows the chain through GetCrossApply; i is incremented before use, so aliases
			// start at __ca__1.
			while (caa != null)
			{
				i += 1;
				SqlExpression funcExpr = y(caa);
				if (funcExpr == null)
				{
					throw aSI.w("SqlException", "Table-valued function '{0}' requires a column reference as the first argument.", Array.Empty<object>());
				}
				SqlColumn copy = c(funcExpr, "__ca__" + i);
				sortedColumns.Add(copy);
				caa = caa.GetCrossApply();
			}
			sqlSelect.SetColumns(sortedColumns);
			return new SqlParser(sqlSelect);
		}
		
		/// <summary>
		/// Re-creates the argument expression as a select column under alias b, picking the column
		/// class by expression type; any other expression type throws.
		/// </summary>
		private static SqlColumn c(SqlExpression a, string b)
		{
			if (a is SqlGeneralColumn)
			{
				SqlGeneralColumn sc = (SqlGeneralColumn)a;
				return new SqlGeneralColumn(sc.GetTable(), sc.GetColumnName(), b);
			}
			else if (a is SqlConstantColumn)
			{
				SqlConstantColumn sc = (SqlConstantColumn)a;
				return new SqlConstantColumn(b, (SqlValueExpression)sc.GetExpr());
			}
			else if (a is SqlFormulaColumn)
			{
				SqlFormulaColumn sc = (SqlFormulaColumn)a;
				return new SqlFormulaColumn(sc.GetColumnName(), b, sc.GetParameters(), sc.GetOverClause());
			}
			else if (a is SqlOperationColumn)
			{
				SqlOperationColumn sc = (SqlOperationColumn)a;
				return new SqlOperationColumn(b, (SqlOperationExpression)sc.GetExpr());
			}
			else if (a is SqlOperationExpression)
			{
				SqlOperationExpression sc = (SqlOperationExpression)a;
				return new SqlOperationColumn(b, sc);
			}
			else if (a is SqlValueExpression)
			{
				SqlValueExpression sc = (SqlValueExpression)a;
				return new SqlConstantColumn(b, sc);
			}
			else if (a is SqlSubQueryExpression)
			{
				SqlSubQueryExpression sc = (SqlSubQueryExpression)a;
				return new SqlSubQueryColumn(b, sc);
			}
			throw WPy.d("simplifyCrossApplyQuery", "Invalid expression type", Array.Empty<object>());
		}
		
		/// <summary>
		/// Rewrites the statement tree: the table loses its cross apply, and a Visit that returns
		/// null marks a node to drop, which the condition visits pass upward.
		/// </summary>
		sealed class CrossApplyRemover : SqlModifier
		{
			private SqlCrossApply removedCrossApply;
			
			protected override SqlTable Visit(SqlTable a)
			{
				if (a.HasCrossApply())
				{
					this.removedCrossApply = a.GetCrossApply();
					// Passing null for the last two arguments leaves the copy without a cross
					// apply; the removed one is kept so FindCrossApply can still find it.
					return new SqlTable(a.GetCatalog(), a.GetSchema(), a.GetName(), a.GetAlias(), a.GetJoin(), a.GetNestedJoin(), a.GetQuery(), a.GetTableValueFunction(), null, null);
				}
				return a;
			}
			
			protected override SqlConditionNode Visit(SqlConditionNode a)
			{
				if (a is SqlCondition)
				{
					return VisitCondition((SqlCondition)a);
				}
				else if (a is SqlConditionInSelect)
				{
					SqlConditionInSelect cs = (SqlConditionInSelect)a;
					SqlExpression left = Visit(cs.GetLeft());
					if (left == null)
					{
						return null;
					}
					if (left != cs.GetLeft())
					{
						return new SqlConditionInSelect(left, cs.GetRightQuery(), cs.IsAll(), cs.GetOperator());
					}
				}
				else if (a is SqlCriteria)
				{
					SqlCriteria c = (SqlCriteria)a;
					SqlExpression a1 = Visit(c.GetLeft());
					// A criterion cannot stand once any of its operands is dropped, so the whole
					// criterion is dropped.
					if (c.GetRight() == null)
					{
						if (a1 == null)
						{
							return null;
						}
						if (a1 != c.GetLeft())
						{
							return new SqlCriteria(a1, c.GetOperator(), c.GetCustomOp(), null, c.GetEscape());
						}
					}
					else
					{
						SqlExpression a2 = Visit(c.GetRight());
						SqlExpression escape = Visit(c.GetEscape());
						if (a1 == null || a2 == null)
						{
							return null;
						}
						if (a1 != c.GetLeft() || a2 != c.GetRight() || escape != c.GetEscape())
						{
							return new SqlCriteria(a1, c.GetOperator(), c.GetCustomOp(), a2, escape);
						}
					}
				}
				return base.Visit(a);
			}
			
			/// <summary>
			/// Under AND a dropped side leaves the other standing, so x = 1 AND ca.v = 2 becomes x
			/// = 1; under any other operator a dropped side removes the whole condition, and if
			/// both sides are dropped null is returned.
			/// </summary>
			private SqlConditionNode VisitCondition(SqlCondition a)
			{
				SqlExpression r1 = Visit(a.GetLeft());
				SqlExpression r2 = Visit(a.GetRight());
				if (r1 == null || r2 == null)
				{
					if (a.GetLogicOp() != SqlLogicalOperator.And)
					{
						return null;
					}
				}
				if (r1 == null)
				{
					if (r2 is SqlConditionNode)
					{
						return (SqlConditionNode)r2;
					}
					return null;
				}
				if (r2 == null)
				{
					if (r1 is SqlConditionNode)
					{
						return (SqlConditionNode)r1;
					}
					return null;
				}
				// A new node is built only when a side changed, so untouched subtrees keep their
				// identity.
				if (r1 != a.GetLeft() || r2 != a.GetRight())
				{
					return new SqlCondition(r1, a.GetLogicOp(), r2);
				}
				return a;
			}
			
			protected override SqlColumn Visit(SqlColumn a)
			{
				if (IsCrossApplyColumn(a))
				{
					return null;
				}
				return a;
			}
			
			/// <summary>
			/// Only general columns are checked, against the cross apply still on the statement's
			/// table or, once Visit(SqlTable) has removed it, the saved one.
			/// </summary>
			private bool IsCrossApplyColumn(SqlColumn a)
			{
				if (a is SqlGeneralColumn)
				{
					SqlCrossApply tvfCrossApply = FindCrossApply();
					if (tvfCrossApply != null)
					{
						return tvfCrossApply.DeclaresColumn(a, true);
					}
				}
				return false;
			}
			
			private SqlCrossApply FindCrossApply()
			{
				SqlCrossApply cname = _statement.GetTable().GetCrossApply();
				if (cname == null)
				{
					// Fall back to the cross apply removed from the table
						return this.removedCrossApply;
				}
				return cname;
			}
		}
	}
}
