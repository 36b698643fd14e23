namespace SharePointConnector
{
	using System;
	using System.Threading;
	using EvdeFen.Sql;

	/// <summary>
	/// Helpers of the normalization steps: K turns on printing the statement around each step,
	/// s tells whether an error of a step stops the steps chained after it.
	/// </summary>
	internal static class NormalizationUtil
	{
		internal static bool K;

		/// <summary>
		/// True for the errors after which no step may go on (out of memory, a stack overflow, an
		/// aborted thread); null and any other error let the chain go on.
		/// </summary>
		internal static bool s(Exception e)
		{
			return e is OutOfMemoryException || e is StackOverflowException || e is ThreadAbortException;
		}

		/// <summary>
		/// The error a step that this build does not hold records.
		/// </summary>
		internal static NotSupportedException Missing(string step)
		{
			return new NotSupportedException("The normalization step " + step + " is not part of this build.");
		}

		/// <summary>
		/// The value of a constant (not a parameter), or null when expr is none or NULL.
		/// </summary>
		internal static object Constant(SqlExpression expr)
		{
			SqlValueExpression value = expr as SqlValueExpression;
			return value == null || value.IsParameter() ? null : value.Evaluate().GetOriginalValue();
		}

		/// <summary>
		/// Runs action on the statement and each SELECT in it (nested queries, sub-queries, unions),
		/// each before its parts are walked.
		/// </summary>
		internal static void EachSelect(SqlStatement stmt, Action<SqlSelectStatement> action)
		{
			new SelectWalker(action).Modify(new SqlParser(stmt));
		}

		/// <summary>
		/// Replaces each GROUP BY expression (groupBy true) or each ORDER BY expression of every SELECT in
		/// the statement by what replace gives for it and its SELECT.
		/// </summary>
		internal static void ReplaceGroupOrOrder(SqlStatement stmt, bool groupBy, Func<SqlSelectStatement, SqlExpression, SqlExpression> replace)
		{
			EachSelect(stmt, delegate(SqlSelectStatement select)
			{
				if (groupBy)
				{
					SqlCollection<SqlExpression> group = select.GetGroupBy();
					for (int i = 0; i < group.Size(); i++)
					{
						group.Set(i, replace(select, group.Get(i)));
					}
					return;
				}
				SqlCollection<SqlOrderSpec> orderBy = select.GetOrderBy();
				for (int i = 0; i < orderBy.Size(); i++)
				{
					orderBy.Set(i, new SqlOrderSpec(replace(select, orderBy.Get(i).GetExpr()), orderBy.Get(i).GetOrder()));
				}
			});
		}

		private sealed class SelectWalker : SqlModifier
		{
			private readonly Action<SqlSelectStatement> action;

			public SelectWalker(Action<SqlSelectStatement> action)
			{
				this.action = action;
			}

			protected override bool Modify(SqlStatement statement)
			{
				if (statement is SqlSelectStatement)
				{
					action((SqlSelectStatement)statement);
				}
				return base.Modify(statement);
			}
		}

		/// <summary>
		/// Whether a and b are constants of one value.
		/// </summary>
		internal static bool Same(SqlExpression a, SqlExpression b)
		{
			object left = Constant(a);
			object right = Constant(b);
			return left != null && right != null && SqlValueComparer.Order(left, right) == 0;
		}
	}
}
