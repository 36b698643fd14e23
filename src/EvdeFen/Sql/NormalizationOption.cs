using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// The normalization steps to run on a query, by the names of NormalizationOptions. Each
	/// Normalize... method tells whether its step is on.
	/// </summary>
	public class NormalizationOption{
		/// <summary>
		/// BuildNormalizationOption does not add these; a caller that wants them must pass them in
		/// the array.
		/// </summary>
		public static readonly string[] DEFAULT_NORMALIZATIONS = { "Criteria", "CriteriaWithNot", "ResolveTableAlias" };

		private readonly HashSet<string> _options;

		private NormalizationOption(IEnumerable<string> options){
			// A null array turns every step off. Names match ignoring case, so "criteria" turns on
			// NormalizeCriteria, and a name given twice counts once.
			_options = new HashSet<string>(options ?? new string[0], StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Only the given names are on, with no defaults added. Unknown names are kept but no
		/// method asks for them.
		/// </summary>
		public static NormalizationOption BuildNormalizationOption(string[] options){
			return new NormalizationOption(options);
		}

		private bool Has(string option){
			return _options.Contains(option);
		}

		public bool NormalizeAnonymousAlias(){ return Has("AnonymousAlias"); }
		public bool NormalizeConcatFlatten(){ return Has("ConcatFlatten"); }
		public bool NormalizeConstantColumn(){ return Has("ConstantColumn"); }
		/// <summary>
		/// The option name has an underscore, Count_Distinct, unlike the method name.
		/// </summary>
		public bool NormalizeCountDistinct(){ return Has("Count_Distinct"); }
		public bool NormalizeCriteria(){ return Has("Criteria"); }
		public bool NormalizeCriteriaInJoin(){ return Has("CriteriaInJoin"); }
		public bool NormalizeCriteriaWithNot(){ return Has("CriteriaWithNot"); }
		public bool NormalizeCriteriaWithSubQuery(){ return Has("CriteriaWithSubQuery"); }
		public bool NormalizeDistinct(){ return Has("Distinct"); }
		public bool NormalizeDummyTable(){ return Has("DummyTable"); }
		public bool NormalizeEmptyGroupBy(){ return Has("EmptyGroupBy"); }
		public bool NormalizeEquiInnerJoin(){ return Has("EquiInnerJoin"); }
		public bool NormalizeExpandAsterisk(){ return Has("ExpandAsterisk"); }
		public bool NormalizeFixUniqueAlias(){ return Has("FixUniqueAlias"); }
		public bool NormalizeFormulaAlias(){ return Has("FormulaAlias"); }
		public bool NormalizeFullOuterJoin(){ return Has("FullOuterJoin"); }
		public bool NormalizeImplicitCommaJoin(){ return Has("ImplicitCommaJoin"); }
		public bool NormalizeImplicitCrossJoin(){ return Has("ImplicitCrossJoin"); }
		public bool NormalizeImplicitInnerJoin(){ return Has("ImplicitInnerJoin"); }
		public bool NormalizeImplicitNaturalJoin(){ return Has("ImplicitNaturalJoin"); }
		public bool NormalizeMinimizeCriteria(){ return Has("MinimizeCriteria"); }
		public bool NormalizeNestedJoin(){ return Has("NestedJoin"); }
		/// <summary>
		/// The option name is AppendNestedQueryTableName, not the method name without its prefix.
		/// </summary>
		public bool NormalizeNestedQueryTableName(){ return Has("AppendNestedQueryTableName"); }
		public bool NormalizeOperationExpression(){ return Has("OperationExpression"); }
		public bool NormalizePredictTrue(){ return Has("PredictTrue"); }
		public bool NormalizeRemoveDistinctIfColumnUnique(){ return Has("RemoveDistinctIfColumnUnique"); }
		public bool NormalizeReplaceAliasInGroupBy(){ return Has("ReplaceAliasInGroupBy"); }
		public bool NormalizeReplaceAliasInOrderBy(){ return Has("ReplaceAliasInOrderBy"); }
		public bool NormalizeReplaceAliasInProjection(){ return Has("ReplaceAliasInProjection"); }
		public bool NormalizeReplaceByAliasInGroupBy(){ return Has("ReplaceByAliasInGroupBy"); }
		public bool NormalizeReplaceByAliasInOrderBy(){ return Has("ReplaceByAliasInOrderBy"); }
		public bool NormalizeReplaceCaseWithNotIn(){ return Has("ReplaceCaseWithNotIn"); }
		public bool NormalizeReplaceOrLogicalOperatorWithInClause(){ return Has("ReplaceOrLogicalOperatorWithInClause"); }
		public bool NormalizeResolveObjectNames(){ return Has("ResolveObjectNames"); }
		public bool NormalizeResolveSingleTableNames(){ return Has("ResolveSingleTableNames"); }
		public bool NormalizeResolveTableAlias(){ return Has("ResolveTableAlias"); }
		public bool NormalizeRightJoin(){ return Has("RightJoin"); }
		public bool NormalizeStrExprOrderBy(){ return Has("StrExprOrderBy"); }
		public bool NormalizeTableExprWithQuery(){ return Has("TableExprWithQuery"); }
		public bool NormalizeUniqueAlias(){ return Has("UniqueAlias"); }
		public bool NormalizeWrapSubExpr(){ return Has("WrapSubExpr"); }
		/// <summary>
		/// These four use the prefix Normalized; their option names still omit it.
		/// </summary>
		public bool NormalizedCoreFunctionSubstitute(){ return Has("CoreFunctionSubstitute"); }
		public bool NormalizedFunctionSubstitute(){ return Has("FunctionSubstitute"); }
		public bool NormalizedSemiAntiJoinEXISTS(){ return Has("SemiAntiJoinEXISTS"); }
		public bool NormalizedSemiAntiJoinIN(){ return Has("SemiAntiJoinIN"); }
	}
}
