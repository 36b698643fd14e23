/*
 * Inspects a parsed SQL query once, at construction, and records which parts of it cannot be
 * handled, along with an overall rating of the result. Evaluate walks the statement's tables,
 * joins, criteria, grouping, having, ordering, limit and offset. For each unsupported part it
 * calls SetResultInfo and AddUnsupportedOperation. SetResultInfo keeps a Partial request from
 * replacing None. AddUnsupportedOperation groups the offending elements by OperationRank in the
 * shared map that GetUnsupportedOperations returns.
 */
namespace QueryEvaluation
{
	internal sealed class UnsupportedOperationsEvaluator : EvdeFen.Sql.IQueryEvaluationResult
	{
		/// <summary>
		/// This starts as Complete; each unsupported part moves it to Partial or None.
		/// </summary>
		private EvdeFen.Sql.ResultInfo resultInfo = EvdeFen.Sql.ResultInfo.Complete;
		/// <summary>
		/// Each rank's list holds the tables, joins, expressions or order specs that triggered it;
		/// the map is filled only while the constructor runs.
		/// </summary>
		internal JIR<EvdeFen.Sql.OperationRank, JIa<object>> unsupportedOperations = new JIR<EvdeFen.Sql.OperationRank, JIa<object>>();
		public UnsupportedOperationsEvaluator(EvdeFen.Sql.SQLQuery query)
		{
			Evaluate(query);
		}
		public EvdeFen.Sql.ResultInfo GetResultInfo()
		{
			return resultInfo;
		}
		public EvdeFen.Sql.SQLQuery GetExecutableQuery()
		{
			return null;
		}
		public JIa<object> GetUnsupportedElements()
		{
			return null;
		}
		public JIR<object, object> GetExecutionTips()
		{
			return null;
		}
		/// <summary>
		/// Returns the field itself, so changes a caller makes to the map are seen by this
		/// instance.
		/// </summary>
		public JIR<EvdeFen.Sql.OperationRank, JIa<object>> GetUnsupportedOperations()
		{
			return unsupportedOperations;
		}
		/// <summary>
		/// A null query, or one without a select, leaves the result Complete and the map empty.
		/// </summary>
		private void Evaluate(EvdeFen.Sql.SQLQuery query)
		{
			EvdeFen.Sql.SqlParser parser = query == null ? null : query.GetQuery();
			if (parser != null && parser.GetSelect() != null)
			{
				EvdeFen.Sql.SqlQueryStatement statement = parser.GetSelect();
				if (statement is EvdeFen.Sql.SqlSelectStatement)
				{
					// Select statements may list several tables and each is checked; other
					// statement kinds expose one table, handled in the else branch.
					foreach (EvdeFen.Sql.SqlTable table in ((EvdeFen.Sql.SqlSelectStatement)statement).GetTables())
					{
						if (!IsPlainTable(table))
						{
							this.SetResultInfo(EvdeFen.Sql.ResultInfo.None);
							this.AddUnsupportedOperation(table, EvdeFen.Sql.OperationRank.SubSelect);
						}
					}
				}
				else
				{
					if (!IsPlainTable(statement.GetTable()))
					{
						this.SetResultInfo(EvdeFen.Sql.ResultInfo.None);
						this.AddUnsupportedOperation(statement.GetTable(), EvdeFen.Sql.OperationRank.SubSelect);
					}
				}
				// Any join sets the result to None, whatever its form.
				foreach (EvdeFen.Sql.SqlJoin join in statement.GetJoins())
				{
					this.SetResultInfo(EvdeFen.Sql.ResultInfo.None);
					this.AddUnsupportedOperation(join, EvdeFen.Sql.OperationRank.Join);
				}
				// IsSupportedCriteria may already record single subconditions under Where; the
				// null element here marks that the whole criteria tree was rejected.
				if (statement.GetCriteria() != null && !IsSupportedCriteria(statement.GetCriteria()))
				{
					this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
					this.AddUnsupportedOperation(null, EvdeFen.Sql.OperationRank.Where);
				}
				if (statement.GetGroupBy() != null)
				{
					foreach (EvdeFen.Sql.SqlExpression groupExpression in statement.GetGroupBy())
					{
						this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
						this.AddUnsupportedOperation(groupExpression, EvdeFen.Sql.OperationRank.Grouping);
					}
				}
				// The order of these checks does not affect the rating, since a later Partial
				// cannot replace an earlier None.
				if (statement is EvdeFen.Sql.SqlSelectStatement && ((EvdeFen.Sql.SqlSelectStatement)statement).GetHavingClause() != null)
				{
					this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
					this.AddUnsupportedOperation(null, EvdeFen.Sql.OperationRank.Having);
				}
				if (statement.GetOrderBy() != null)
				{
					foreach (EvdeFen.Sql.SqlOrderSpec orderSpec in statement.GetOrderBy())
					{
						this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
						this.AddUnsupportedOperation(orderSpec, EvdeFen.Sql.OperationRank.OrderBy);
					}
				}
				if (statement.GetLimitExpr() != null)
				{
					this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
					this.AddUnsupportedOperation(statement.GetLimitExpr(), EvdeFen.Sql.OperationRank.Limit);
				}
				if (statement.GetOffsetExpr() != null)
				{
					this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
					this.AddUnsupportedOperation(statement.GetOffsetExpr(), EvdeFen.Sql.OperationRank.Offset);
				}
			}
		}
		private bool IsPlainTable(EvdeFen.Sql.SqlTable table)
		{
			if (table.IsNestedQueryTable())
			{
				return false;
			}
			if (table.IsFunctionValueTable())
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// An And condition passes when at least one side passes, and the failing side is recorded.
		/// Leaf criteria pass only for EQUAL, LIKE or the custom PREDICT TRUE operator. Any other
		/// node type passes.
		/// </summary>
		private bool IsSupportedCriteria(EvdeFen.Sql.SqlConditionNode node)
		{
			if (node is EvdeFen.Sql.SqlCondition)
			{
				EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)node;
				if (EvdeFen.Sql.SqlLogicalOperator.And != condition.GetLogicOp())
				{
					return false;
				}
				bool leftSupported = true;
				bool rightSupported = true;
				EvdeFen.Sql.SqlExpression left = condition.GetLeft();
				if (left is EvdeFen.Sql.SqlConditionNode)
				{
					leftSupported = IsSupportedCriteria((EvdeFen.Sql.SqlConditionNode)left);
				}
				EvdeFen.Sql.SqlExpression right = condition.GetRight();
				if (right is EvdeFen.Sql.SqlConditionNode)
				{
					rightSupported = IsSupportedCriteria((EvdeFen.Sql.SqlConditionNode)right);
				}
				// Example: for a = 1 AND b > 2, the left leaf passes and the right fails, so the
				// right side is recorded and true is returned. If both sides fail, nothing is
				// recorded here and the caller handles it.
				if (!leftSupported && !rightSupported)
				{
					return false;
				}
				if (!leftSupported)
				{
					this.AddUnsupportedOperation(left, EvdeFen.Sql.OperationRank.Where);
					this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
				}
				else
				{
					if (!rightSupported)
					{
						this.AddUnsupportedOperation(right, EvdeFen.Sql.OperationRank.Where);
						this.SetResultInfo(EvdeFen.Sql.ResultInfo.Partial);
					}
				}
			}
			else
			{
				if (node is EvdeFen.Sql.SqlCriteria)
				{
					EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria)node;
					if (EvdeFen.Sql.ComparisonType.EQUAL != criteria.GetOperator() && EvdeFen.Sql.ComparisonType.LIKE != criteria.GetOperator() && !"PREDICT TRUE".Equals(criteria.GetCustomOp()))
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// A Partial request is dropped once the result is None. A request equal to 0 is dropped
		/// once the result is None or Partial. Any other request, None included, is stored.
		/// </summary>
		private void SetResultInfo(EvdeFen.Sql.ResultInfo info)
		{
			if (info == EvdeFen.Sql.ResultInfo.Partial)
			{
				if (resultInfo == EvdeFen.Sql.ResultInfo.None)
				{
					return;
				}
			}
			else
			{
				if (info == 0)
				{
					if (resultInfo == EvdeFen.Sql.ResultInfo.None || resultInfo == EvdeFen.Sql.ResultInfo.Partial)
					{
						return;
					}
				}
			}
			resultInfo = info;
		}
		private void AddUnsupportedOperation(object element, EvdeFen.Sql.OperationRank rank)
		{
			JIa<object> elements;
			if (!unsupportedOperations.ContainsKey(rank))
			{
				elements = new JIa<object>();
				unsupportedOperations.hn(rank, elements);
			}
			else
			{
				elements = unsupportedOperations.q(rank);
			}
			// Null elements, passed for whole-clause Where and Having, still reach the rank's list
			// lookup above but add nothing to the list.
			if (element != null)
			{
				elements.Add(element);
			}
		}
	}
}
