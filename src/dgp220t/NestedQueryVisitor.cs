/*
 * Runs a processor's hq on every nested query reached while a statement is visited: derived
 * tables, nested joins, subquery columns, EXISTS and IN subqueries, and subqueries on either side
 * of a criterion. Each failure is added to the shared errors list, so the rest of the statement is
 * still processed. Exceptions from criterion subqueries are dropped without being recorded.
 * AsteriskColumnExpander and TableSchemaResolver pass themselves as the processor, which gives the
 * recursion into inner queries.
 */
using EvdeFen.Sql;
using dgp220t;
using System;
using System.Collections.Generic;

namespace dgp220t
{
	internal sealed class NestedQueryVisitor : ISqlQueryVisitor
	{
		public NestedQueryVisitor(kRV processor, IList<Exception> errors, IDataMetadata metadata)
		{
			this.processor = processor;
			this.errors = errors;
			this.metadata = metadata;
		}

		public void Visit(SqlTable table)
		{
			if (table.IsNestedQueryTable())
			{
				try
				{
					this.processor.hq(table.GetQuery(), this.metadata);
				}
				catch (Exception item)
				{
					this.errors.Add(item);
				}
			}
			if (table.IsNestedJoinTable())
			{
				try
				{
					this.Visit(table.GetNestedJoin());
				}
				catch (Exception item2)
				{
					this.errors.Add(item2);
				}
			}
			if (table.HasJoin())
			{
				SqlJoin join = table.GetJoin();
				// Joined tables are visited recursively, so the whole join chain is covered.
				this.Visit(join.GetTable());
				table = join.GetTable();
			}
		}

		public void Visit(SqlStatement statement)
		{
		}

		public void Visit(SqlColumn column)
		{
			if (column is SqlSubQueryColumn)
			{
				try
				{
					// A subquery column whose expression is not a SqlSubQueryExpression fails this
					// cast, and that failure is recorded too.
					this.processor.hq(((SqlSubQueryExpression)column.GetExpr()).GetQuery(), this.metadata);
				}
				catch (Exception item)
				{
					this.errors.Add(item);
				}
			}
		}

		public void Visit(SqlConditionNode condition)
		{
			if (condition is SqlConditionExists)
			{
				try
				{
					this.processor.hq(((SqlConditionExists)condition).GetSubQuery(), this.metadata);
				}
				catch (Exception item)
				{
					this.errors.Add(item);
				}
				return;
			}
			if (condition is SqlConditionInSelect)
			{
				try
				{
					this.processor.hq(((SqlConditionInSelect)condition).GetRightQuery(), this.metadata);
				}
				catch (Exception item2)
				{
					this.errors.Add(item2);
				}
				return;
			}
			if (condition is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)condition;
				if (sqlCriteria.GetLeft() is SqlSubQueryExpression)
				{
					try
					{
						this.processor.hq(((SqlSubQueryExpression)sqlCriteria.GetLeft()).GetQuery(), this.metadata);
					}
					catch (Exception)
					{
					}
				}
				if (sqlCriteria.GetRight() is SqlSubQueryExpression)
				{
					try
					{
						this.processor.hq(((SqlSubQueryExpression)sqlCriteria.GetRight()).GetQuery(), this.metadata);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private readonly kRV processor;

		private readonly IList<Exception> errors;

		private readonly IDataMetadata metadata;
	}
}
