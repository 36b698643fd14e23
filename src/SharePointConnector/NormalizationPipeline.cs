/*
 * Builds and runs an ordered list of SQL normalization steps over one statement tree. Normalize
 * clears the list, checkOption turns each enabled flag of the stored NormalizationOption into an
 * option value in a fixed order, and addNormalizationElement maps that value to one Normalizer,
 * which it appends to the list. The steps are then called one after another on the same root, so
 * each sees the tree as the steps before it left it. Every step gets the same exceptions list, and
 * all but the dummy-table step get the same metadata object.
 */
namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normaliztion proccessor class using unrecommended normalization.
	/// 
	/// </summary>
	/// <seealso cref="NormalizationOption">
	/// 
	/// </seealso>
	internal sealed class NormalizationPipeline
	{
		/// <summary>
		/// Queried on every Normalize call; which of its flags are set decides which steps are
		/// built.
		/// </summary>
		private readonly EvdeFen.Sql.NormalizationOption option;

		/// <summary>
		/// Shared by reference with every step built here, so errors the steps record collect in
		/// the caller's list.
		/// </summary>
		private readonly IList<Exception> exceptions;

		/// <summary>
		/// Handed to each step's constructor except DummyTableNormalizer, which takes only the
		/// exceptions list.
		/// </summary>
		private readonly EvdeFen.Sql.IDataMetadata dmeta;

		/// <summary>
		/// Holds the steps in run order; only addNormalizationElement appends to it, and Normalize
		/// replaces it before refilling.
		/// </summary>
		private ItemList<Normalizer> normalizers = new ItemList<Normalizer>();

		/// <summary> Constructs NormalizationPipeline.
		/// 
		/// </summary>
		/// <param name="option">
		/// </param>
		/// <param name="exceptions">
		/// </param>
		public NormalizationPipeline(EvdeFen.Sql.NormalizationOption option, EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions)
		{
			// The three arguments are only stored here; no step is built until Normalize runs, so
			// checkOption queries the option object at each call.
			this.option = option;
			this.exceptions = exceptions;
			this.dmeta = dmeta;
		}

		/// <summary> process the specified statement.
		/// 
		/// </summary>
		/// <param name="root">
		/// </param>
		public void Normalize(EvdeFen.Sql.SqlStatement root)
		{
			// Steps are rebuilt on every call, so each enabled step runs once per call.
			normalizers = new ItemList<Normalizer>();
			// Must run before the loop, which only walks what this fills in; with no flag enabled
			// the list stays empty and root is left unchanged.
			checkOption(option);

			// When K is set, the tree is written to standard output before any step and again
			// after each one, labelled with that step's K() text.
			if (NormalizationUtil.K)
			{
				System.Console.Out.WriteLine("***** Entering normalization *****");
				System.Console.Out.WriteLine(root.ToString());
			}
			// The using block disposes the enumerator even if a step throws; Normalize has no
			// catch, so an exception escaping a step ends the loop and the later steps are skipped
			// for this root.
			using (ItemEnumerator<Normalizer> t = normalizers.v())
			{
				while (t.MoveNext())
				{
					Normalizer d = t.Current;
					// Every step receives the same root object and the loop uses no return value,
					// so any change to the statement is made on the tree itself.
					d.D(root);
					if (NormalizationUtil.K)
					{
						System.Console.Out.WriteLine("*****After <" + d.K() + "> *****");
						System.Console.Out.WriteLine(root.ToString());
					}
				}
			}
		}

		/// <summary> Check if option is enable, add it sets the element queue.
		/// 
		/// </summary>
		/// <param name="option">
		/// </param>
		private void checkOption(EvdeFen.Sql.NormalizationOption option)
		{
			// Only one implicit-join step is built: the else-if chain takes the first set flag in
			// the order comma, natural, cross, inner, so with both the natural and cross flags set
			// only the natural form is used.
			if (option.NormalizeImplicitCommaJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ImplicitCommaJoin);
			}
			else if (option.NormalizeImplicitNaturalJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ImplicitNaturalJoin);
			}
			else if (option.NormalizeImplicitCrossJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ImplicitCrossJoin);
			}
			else if (option.NormalizeImplicitInnerJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ImplicitInnerJoin);
			}

			// From here each flag is tested on its own, so any combination may be enabled, and the
			// order of these tests is the order in which the steps run.
			if (option.NormalizeConcatFlatten())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ConcatFlatten);
			}
			if (option.NormalizeOperationExpression())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.OperationExpression);
			}
			if (option.NormalizeAnonymousAlias())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.AnonymousAlias);
			}
			if (option.NormalizeExpandAsterisk())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ExpandAsterisk);
			}
			if (option.NormalizeNestedQueryTableName())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.AppendNestedQueryTableName);
			}
			if (option.NormalizeRightJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.RightJoin);
			}
			if (option.NormalizeNestedJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.NestedJoin);
			}
			if (option.NormalizeEquiInnerJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.EquiInnerJoin);
			}

			if (option.NormalizeRemoveDistinctIfColumnUnique())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique);
			}
			if (option.NormalizeStrExprOrderBy())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.StrExprOrderBy);
			}

			// The subquery-criteria and the two semi/anti-join steps are added after the
			// join-shape steps above, so they run on a tree whose implicit, right and nested joins
			// have already been rewritten when those flags are set.
			if (option.NormalizeCriteriaWithSubQuery())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.CriteriaWithSubQuery);
			}

			if (option.NormalizedSemiAntiJoinEXISTS())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.SemiAntiJoinEXISTS);
			}

			if (option.NormalizedSemiAntiJoinIN())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.SemiAntiJoinIN);
			}

			if (option.NormalizeFormulaAlias())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.FormulaAlias);
			}

			if (option.NormalizeTableExprWithQuery())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.TableExprWithQuery);
			}

			if (option.NormalizeRemoveDistinctIfColumnUnique())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique);
			}

			if (option.NormalizeConstantColumn())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ConstantColumn);
			}

			if (option.NormalizeDistinct())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.Distinct);
			}

			// Group-by and order-by alias replacement are separate flags but share one normalizer
			// class; each set flag adds its own instance, built with that flag's option value.
			if (option.NormalizeReplaceAliasInGroupBy())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceAliasInGroupBy);
			}
			if (option.NormalizeReplaceAliasInOrderBy())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceAliasInOrderBy);
			}
			if (option.NormalizeReplaceByAliasInGroupBy())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceByAliasInGroupBy);
			}
			if (option.NormalizeReplaceByAliasInOrderBy())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceByAliasInOrderBy);
			}
			if (option.NormalizeCountDistinct())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.Count_Distinct);
			}
			if (option.NormalizeCriteriaInJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.CriteriaInJoin);
			}

			// The condition rewrites run in this fixed order: PredictTrue, CriteriaWithNot,
			// ReplaceCaseWithNotIn, Criteria, then MinimizeCriteria, each working on the
			// conditions the previous one left.
			if (option.NormalizePredictTrue())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.PredictTrue);
			}
			if (option.NormalizeCriteriaWithNot())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.CriteriaWithNot);
			}
			if (option.NormalizeReplaceCaseWithNotIn())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceCaseWithNotIn);
			}
			if (option.NormalizeCriteria())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.Criteria);
			}
			if (option.NormalizeMinimizeCriteria())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.MinimizeCriteria);
			}

			if (option.NormalizeWrapSubExpr())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.WrapSubExpr);
			}

			// FixUniqueAlias is added before UniqueAlias, so when both are set the unique-alias
			// step walks the statement after any column renames the fixer made.
			if (option.NormalizeFixUniqueAlias())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.FixUniqueAlias);
			}

			if (option.NormalizeUniqueAlias())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.UniqueAlias);
			}

			// Both function-substitution flags may be set; each adds a separate
			// FunctionSubstituteNormalizer, the general one first.
			if (option.NormalizedFunctionSubstitute())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.FunctionSubstitute);
			}
			if (option.NormalizedCoreFunctionSubstitute())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.CoreFunctionSubstitute);
			}

			if (option.NormalizeResolveTableAlias())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ResolveTableAlias);
			}

			if (option.NormalizeDummyTable())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.DummyTable);
			}

			if (option.NormalizeResolveObjectNames())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ResolveObjectNames);
			}
			// This flag is named for single table names but adds the AnnotateTableName step.
			if (option.NormalizeResolveSingleTableNames())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.AnnotateTableName);
			}

			if (option.NormalizeEmptyGroupBy())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.EmptyGroupBy);
			}
			if (option.NormalizeFullOuterJoin())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.FullOuterJoin);
			}

			if (option.NormalizeReplaceAliasInProjection())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceAliasInProjection);
			}

			if (option.NormalizeReplaceOrLogicalOperatorWithInClause())
			{
				addNormalizationElement(EvdeFen.Sql.NormalizationOptions.ReplaceOrLogicalOperatorWithInClause);
			}
		}

		/// <summary> Builds the Element chain each NormalizationOption.
		/// 
		/// </summary>
		/// <param name="o">
		/// </param>
		private void addNormalizationElement(EvdeFen.Sql.NormalizationOptions o)
		{
			// Every value checkOption can pass has a case below; a value without one falls through
			// the switch and adds nothing, since there is no default.
			switch (o)
			{
				case EvdeFen.Sql.NormalizationOptions.ImplicitCommaJoin:
				case EvdeFen.Sql.NormalizationOptions.ImplicitNaturalJoin:
				case EvdeFen.Sql.NormalizationOptions.ImplicitCrossJoin:
				case EvdeFen.Sql.NormalizationOptions.ImplicitInnerJoin:
					// The four implicit-join values share one class; the value itself is passed as
					// the option, and ImplicitJoinNormalizer picks its join visitor from it.
					normalizers.Add(new ImplicitJoinNormalizer(o, dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.TableExprWithQuery:
					// Like the implicit joins, this step takes the option value as an argument
					// instead of fixing it in its own constructor.
					normalizers.Add(new TableExprQueryNormalizer(o, dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.CriteriaWithSubQuery:
					normalizers.Add(new SubQueryCriteriaNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.CriteriaWithNot:
					normalizers.Add(new NotCriteriaNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ReplaceCaseWithNotIn:
					normalizers.Add(new CaseToNotInNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.Criteria:
					normalizers.Add(new CriteriaNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ResolveTableAlias:
					normalizers.Add(new TableAliasResolver(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.FixUniqueAlias:
					normalizers.Add(new UniqueAliasFixer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.UniqueAlias:
					normalizers.Add(new UniqueAliasNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.CriteriaInJoin:
					normalizers.Add(new JoinCriteriaNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.OperationExpression:
					normalizers.Add(new OperationExpressionNormalizer(dmeta, exceptions));
					break;
				case EvdeFen.Sql.NormalizationOptions.AppendNestedQueryTableName:
					normalizers.Add(new NestedQueryTableNameNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.RightJoin:
					normalizers.Add(new RightJoinNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.MinimizeCriteria:
					normalizers.Add(new CriteriaMinimizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ConstantColumn:
					normalizers.Add(new ConstantColumnNormalizer(dmeta, exceptions));
					break;
				case EvdeFen.Sql.NormalizationOptions.EmptyGroupBy:
					normalizers.Add(new EmptyGroupByNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.FormulaAlias:
					normalizers.Add(new FormulaAliasNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.NestedJoin:
					normalizers.Add(new NestedJoinNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.Distinct:
					normalizers.Add(new DistinctNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.Count_Distinct:
					normalizers.Add(new CountDistinctNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.PredictTrue:
					normalizers.Add(new PredictTrueNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.EquiInnerJoin:
					normalizers.Add(new EquiInnerJoinNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.FullOuterJoin:
					normalizers.Add(new FullOuterJoinNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.SemiAntiJoinIN:
					normalizers.Add(new SemiAntiJoinInNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.SemiAntiJoinEXISTS:
					normalizers.Add(new SemiAntiJoinExistsNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.FunctionSubstitute:
					// Both substitution steps share one class and differ in the option value and
					// the FunctionSubstitutions member they are given, k here and m for the core
					// step.
					normalizers.Add(new FunctionSubstituteNormalizer(EvdeFen.Sql.NormalizationOptions.FunctionSubstitute, dmeta, exceptions, FunctionSubstitutions.k));
					break;
				case EvdeFen.Sql.NormalizationOptions.CoreFunctionSubstitute:
					normalizers.Add(new FunctionSubstituteNormalizer(EvdeFen.Sql.NormalizationOptions.CoreFunctionSubstitute, dmeta, exceptions, FunctionSubstitutions.m));
					break;

				case EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique:
					normalizers.Add(new RemoveDistinctNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.StrExprOrderBy:
					normalizers.Add(new StrExprOrderByNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.WrapSubExpr:
					normalizers.Add(new WrapSubExprNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ConcatFlatten:
					normalizers.Add(new ConcatFlattenNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ExpandAsterisk:
					normalizers.Add(new ExpandAsteriskNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.AnonymousAlias:
					normalizers.Add(new AnonymousAliasNormalizer(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ReplaceAliasInGroupBy:
				case EvdeFen.Sql.NormalizationOptions.ReplaceAliasInOrderBy:
					// o is passed through, so the one class is built with either value.
					normalizers.Add(new ReplaceAliasInGroupByNormalizer(dmeta, exceptions, o));
					break;

				case EvdeFen.Sql.NormalizationOptions.ReplaceByAliasInGroupBy:
				case EvdeFen.Sql.NormalizationOptions.ReplaceByAliasInOrderBy:
					normalizers.Add(new ReplaceByAliasNormalizer(dmeta, exceptions, o));
					break;

				case EvdeFen.Sql.NormalizationOptions.DummyTable:
					// The only step built without dmeta.
					normalizers.Add(new DummyTableNormalizer(exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ResolveObjectNames:
					normalizers.Add(new ObjectNameResolver(dmeta, exceptions));
					break;
				case EvdeFen.Sql.NormalizationOptions.AnnotateTableName:
					normalizers.Add(new TableNameAnnotator(dmeta, exceptions));
					break;

				case EvdeFen.Sql.NormalizationOptions.ReplaceAliasInProjection:
					normalizers.Add(new ProjectionAliasNormalizer(dmeta, exceptions));
					break;
				case EvdeFen.Sql.NormalizationOptions.ReplaceOrLogicalOperatorWithInClause:
					// Last case checkOption reaches, so when enabled this step runs after all
					// others in the same call.
					normalizers.Add(new OrToInClauseNormalizer(dmeta, exceptions));
					break;
			}
		}
	}
}
