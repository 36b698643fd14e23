namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The step of ReplaceOrLogicalOperatorWithInClause: equalities of one column with constants or
	/// parameters joined by OR become one IN list, "a = 1 OR a = 2 OR b = 3" becomes
	/// "a IN (1, 2) OR b = 3".
	/// </summary>
	internal sealed class OrToInClauseNormalizer : Normalizer
	{
		public OrToInClauseNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ReplaceOrLogicalOperatorWithInClause, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				new OrToInModifier().Modify(new SqlParser(stmt));
			}
			catch (Exception e)
			{
				E.Add(e);
			}
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}

		private sealed class OrToInModifier : SqlModifier
		{
			protected override SqlConditionNode Visit(SqlConditionNode condition)
			{
				SqlConditionNode visited = base.Visit(condition);
				SqlCondition or = visited as SqlCondition;
				if (or == null || or.GetLogicOp() != SqlLogicalOperator.Or)
				{
					return visited;
				}
				List<SqlExpression> leaves = new List<SqlExpression>();
				Flatten(or, leaves);
				// The values each column is compared with, by the column's text; kept holds the
				// leaves that stay, a column's first comparison standing for all of its values.
				Dictionary<string, List<SqlExpression>> values = new Dictionary<string, List<SqlExpression>>();
				List<SqlExpression> kept = new List<SqlExpression>();
				foreach (SqlExpression leaf in leaves)
				{
					SqlExpression[] items = ValuesOf(leaf);
					if (items == null)
					{
						kept.Add(leaf);
						continue;
					}
					string column = Text(leaf);
					if (!values.ContainsKey(column))
					{
						values[column] = new List<SqlExpression>();
						kept.Add(leaf);
					}
					values[column].AddRange(items);
				}
				if (kept.Count == leaves.Count)
				{
					return visited;
				}
				SqlExpression result = null;
				foreach (SqlExpression leaf in kept)
				{
					SqlExpression item = leaf;
					if (ValuesOf(leaf) != null && values[Text(leaf)].Count > 1)
					{
						item = new SqlCriteria(((SqlCriteria)leaf).GetLeft(), ComparisonType.IN, new SqlExpressionList(values[Text(leaf)].ToArray()));
					}
					result = result == null ? item : new SqlCondition(result, SqlLogicalOperator.Or, item);
				}
				return (SqlConditionNode)result;
			}

			/// <summary>
			/// The values of "column = value" or "column IN (values)", or null for any other condition.
			/// </summary>
			private static SqlExpression[] ValuesOf(SqlExpression leaf)
			{
				SqlCriteria criteria = leaf as SqlCriteria;
				if (criteria == null || !(criteria.GetLeft() is SqlGeneralColumn))
				{
					return null;
				}
				if (criteria.GetOperator() == ComparisonType.EQUAL && criteria.GetRight() is SqlValueExpression)
				{
					return new[] { criteria.GetRight() };
				}
				SqlExpressionList list = criteria.GetRight() as SqlExpressionList;
				if (criteria.GetOperator() != ComparisonType.IN || list == null)
				{
					return null;
				}
				foreach (SqlExpression value in list.GetExprList())
				{
					if (!(value is SqlValueExpression))
					{
						return null;
					}
				}
				return list.GetExprList();
			}

			private static string Text(SqlExpression leaf)
			{
				return SqlBuilder.CreateBuilder().BuildExpression(((SqlCriteria)leaf).GetLeft());
			}

			private static void Flatten(SqlExpression expr, List<SqlExpression> leaves)
			{
				SqlCondition or = expr as SqlCondition;
				if (or != null && or.GetLogicOp() == SqlLogicalOperator.Or)
				{
					Flatten(or.GetLeft(), leaves);
					Flatten(or.GetRight(), leaves);
				}
				else
				{
					leaves.Add(expr);
				}
			}
		}
	}
}
