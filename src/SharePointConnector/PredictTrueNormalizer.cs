/*
 * Rewrites the WHERE and HAVING conditions of each select statement through a ConditionModifier
 * and stores the modifier's results back on the statement. Unions are walked recursively down both
 * sides, and any exception is added to E instead of propagating.
 */
namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization element class for Product of Predicates
	/// e.g." ... WHERE 1 = 1" -&gt; "... WHERE TRUE"
	/// </summary>
	internal sealed class PredictTrueNormalizer : Normalizer
	{
		public PredictTrueNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.PredictTrue, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				processSelectStmt((EvdeFen.Sql.SqlQueryStatement) stmt);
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

		private static EvdeFen.Sql.SqlQueryStatement processSelectStmt(EvdeFen.Sql.SqlQueryStatement stmt)
		{
			// Both sides of a union are handled; the union node's own conditions are not touched
			// here, and nested unions recurse further.
			if (stmt is EvdeFen.Sql.SqlSelectUnionStatement)
			{
				processSelectStmt(((EvdeFen.Sql.SqlSelectUnionStatement) stmt).GetLeft());
				processSelectStmt(((EvdeFen.Sql.SqlSelectUnionStatement) stmt).GetRight());
				return stmt;
			}
			else
			{
				EvdeFen.Sql.SqlSelectStatement selStmt = (EvdeFen.Sql.SqlSelectStatement) stmt;

				// One modifier serves both clauses: each clause is fed in and read back before the
				// next, and a null clause is skipped.
				ConditionModifier predTrue = new ConditionModifier();

				EvdeFen.Sql.SqlConditionNode crit = selStmt.GetCriteria();

				if (crit != null)
				{
					predTrue.D(crit);
					selStmt.SetCriteria((EvdeFen.Sql.SqlConditionNode) predTrue.D());
				}

				EvdeFen.Sql.SqlConditionNode having = selStmt.GetHavingClause();

				if (having != null)
				{
					predTrue.D(having);
					selStmt.SetHavingClause((EvdeFen.Sql.SqlConditionNode) predTrue.D());
				}

				return selStmt;
			}
		}
	}
}
