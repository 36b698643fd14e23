/*
 * Defines the enumerations shared by the SQL layer: clause kinds, comparison, join and union
 * kinds, option keys, normalization steps, token kinds, and window and alter operation kinds. No
 * member has an explicit value, so each member's number is its position counted from zero, and
 * default(T) for every enum here is its first member. Interfaces use them as keys and codes:
 * IDataConnection.GetDbOption takes a DbOptions, IValueComparer.Compare takes a ComparisonType,
 * and IQueryEvaluationResult reports ResultInfo and OperationRank.
 */
using EvdeFen.Sql;
namespace EvdeFen.Sql{
	/// <summary>
	/// NONE is 0 and VALUES is 8, so an unset CLAUSE_TYPE field reads as NONE.
	/// </summary>
	public enum CLAUSE_TYPE{
		NONE,
		COLUMNS,
		TABLE,
		CRITERIA,
		GROUPBY,
		HAVING,
		ORDERBY,
		NESTED_QUERY,
		VALUES
	}

	/// <summary>
	/// NONE is 0, EQUAL is 1, NOT_EQUAL is 6 and CUSTOM is 14. An unset ComparisonType therefore
	/// reads as NONE.
	/// </summary>
	public enum ComparisonType{
		NONE,
		EQUAL,
		BIGGER_EQUAL,
		BIGGER,
		SMALLER_EQUAL,
		SMALLER,
		NOT_EQUAL,
		IS_NOT,
		IS,
		FALSE,
		LIKE,
		IN,
		NOT_IN,
		CONTAINS,
		CUSTOM
	}

	/// <summary>
	/// These are the keys read by IDataConnection.GetDbOption and
	/// IProviderOptionsExtension.GetConfig, both of which return Object. The list is not sorted,
	/// and each value follows its position, so inserting a member anywhere but the end renumbers
	/// every later member. default(DbOptions) is ADOOpsFullColumnNameForJoins.
	/// </summary>
	public enum DbOptions{
		ADOOpsFullColumnNameForJoins,
		ADOOpsTableAliasAsPrefix,
		AllowDateLiterals,
		AllowListExtraColumns,
		AllowMultipleSchemas,
		AllowUpdatesWithoutKey,
		AllowUpdateWithSubQuery,
		AllowUpdateKeys,
		AllowUpdateView,
		AllowNormalizeSQL,
		AllowEvaluateCriteria,
		AllowScalarFunctions,
		AltQueryProcessor,
		BatchOperationMode,
		BinaryDataFormat,
		BinaryDataOperation,
		CacheKeyProperties,
		CacheMetadataSchemas,
		CacheMetadataTables,
		CacheMetadataTableColumns,
		CacheMetadataProcedures,
		CacheMetadataProcedureParameters,
		CacheMetadataIndex,
		CaseSensitive,
		CatalogProperty,
		CheckNumericDateRanges,
		ClusterManager,
		CultureName,
		CustomizedProviderFunctionFilter,
		CustomizedSysCatalogs,
		CustomizedSysTableColumns,
		CustomizedSysViewColumns,
		CustomizedSysTables,
		CustomizedSysViews,
		CustomizedProcedures,
		CustomizedProcedureParameters,
		CustomizedTableTypeExtension,
		CustomizedCapabilities,
		CustomTokenStores,
		CheckCacheUseParentId,
		ClientPagingMode,
		CreateSchemaProcedures,
		CriteriaDateFilter,
		DataTypeExtensionClass,
		DataContextChain,
		DefaultCatalog,
		Dialect,
		DisableAutoCommitInBatch,
		DisableEngineOptimization,
		EnableEFAdvancedQuery,
		ExpandAsteriskColumn,
		ExternalBulkInfoColumns,
		ExpandCatalogSchemas,
		FixedPageSize,
		FlexibleSchema,
		FunctionResolverExtension,
		HasDynamicProperty,
		HasEmbeddedOAuthToken,
		IdentifierCloseQuote,
		IdentifierOpenQuote,
		IdentifierPattern,
		InsertOptimizationBehavior,
		IsBulkModeSupport,
		JdbcDbUrlPattern,
		KeyProperties,
		MaxCachePageCount,
		MaximumRequestRetries,
		MaxKeyColumnSize,
		MergeAlways,
		NewGeneralEvaluation,
		NormalizationOptions,
		NumericFunctions,
		OAuthGrantType,
		OAuthRefreshPercent,
		OptimizationEtc,
		PageSizeValueSource,
		ParallelLevel,
		ParallelPageProviderQueueSize,
		ParameterMarkerFormat,
		ParameterNameMaxLength,
		ParseSql,
		PersistingInternalTables,
		PreferredCacheOptions,
		PreferredDateFormats,
		PreferNETDateFormat,
		ProviderOptionsExtensionClass,
		PseudoColumns,
		PseudoFunctions,
		PseudoTableProvider,
		PagingMode,
		PageBufferMaxPages,
		QueryEvaluation,
		QueryFullMetadata,
		QueryPassthroughAlternativeName,
		QuerySlicer,
		ReplicateQueryIndividualRecords,
		ReplicationGetDeletedBuffer,
		ReplicationMaxDateQuery,
		ReplicationMaxFunction,
		ReplicationMinDateQuery,
		ReplicationMinFunction,
		ReplicationStartDate,
		ReplicationSkipGetDeleted,
		ReplicationSupportDeleted,
		ReplicationTimeCheckColumns,
		IgnoreIntervalsOnInitialReplicate,
		ReplicationReplaceInvalidDatesWithNull,
		ReplicationSkipTables,
		ReportsGMTTime,
		RequiresInputArgs,
		RetryWaitTime,
		ResetSchemaCacheOnDDL,
		RSBKnownOperations,
		ResultsIncludeSchema,
		SchemaProperty,
		ServerSideFunctions,
		SortProcedures,
		SortTables,
		SourceDatetimeStringFormat,
		SourceDateStringFormat,
		SourceTimeStringFormat,
		SourceResolvesAliases,
		SourceResolvesBatchSize,
		SourceResolvesConstantColumns,
		SourceResolvesFunctions,
		SQLDialectCustomCompareOp,
		SQLCapabilityCriteria,
		SSISSourceDefineClass,
		StatementFactory,
		StringFunctions,
		SupportsAccessMultipleIdSelect,
		SupportsDateLiterals,
		SupportDeleteAll,
		SupportEnhancedSql,
		SupportLastResultQuery,
		SupportIntervalExpressions,
		SupportInsertWithoutCreateTable,
		SupportMetaQueryFilter,
		SupportMetaSchemaFilter,
		SupportNoTableQuery,
		SupportPreparedQuerySchema,
		SupportSchemaOnlyQuery,
		SupportsMultipleCatalogs,
		SupportsMultipleSchemas,
		SupportsOnlyCatalogOrSchema,
		SupportTransaction,
		SupportsMetadataTableExactFilter,
		SupportIndexInProvider,
		SupportServerFuncWithSeparateParams,
		SystemFunctions,
		TestConnectionOp,
		TimeDateFunctions,
		UseConnectionPooling,
		UseGMTForDates,
		UseInputCatAndScheInProcedures,
		UseInternalName,
		UseICoreConnectionInProvider,
		UseMappedInput,
		UseNewHttpApi,
		UseNewResultSetPolicy,
		UseOAuth,
		UseRSBTime,
		UseSSL,
		UseTimeZoneForTime,
		UseVectorItemsInBatch,
		UseNewBatch,
		ValidateInsertColumns,
		VerifyQueryTableQualifier,
		XAuthProperties,
		HttpInBufferSize,
		SQLKeywords,
		UpdateOptimizationBehavior,
		ValidateColumnType,
		EnableCachedQueryMetadata,
		RebuildSPIntoCall,
		ValidateStoredProcedure,
		UseStoredProcedureIdentifiers,
		AllowQueryPassThroughForSP,
		DateFormats,
		Schemas,
		RSBExtensions,
		OLAPHierarchyColumnMapping
	}

	/// <summary>
	/// NONE is last, at 9, so default(JoinType) is LEFT, not NONE. A field meant to hold no join
	/// must be set to NONE explicitly.
	/// </summary>
	public enum JoinType{
		LEFT,
		RIGHT,
		FULL,
		INNER,
		CROSS,
		NATURAL,
		COMMA,
		LEFT_SEMI,
		LEFT_ANTI,
		NONE
	}

	/// <summary>
	/// Values are consecutive integers, not powers of two, so ORing members does not form a set.
	/// For example, ImplicitNaturalJoin (1) | ImplicitCrossJoin (2) gives 3, which is
	/// ImplicitInnerJoin.
	/// </summary>
	public enum NormalizationOptions{
		ImplicitCommaJoin,
		ImplicitNaturalJoin,
		ImplicitCrossJoin,
		ImplicitInnerJoin,
		TableExprWithQuery,
		CriteriaWithSubQuery,
		CriteriaWithNot,
		Criteria,
		ResolveTableAlias,
		FixUniqueAlias,
		UniqueAlias,
		CriteriaInJoin,
		OperationExpression,
		AppendNestedQueryTableName,
		RightJoin,
		MinimizeCriteria,
		ConstantColumn,
		FormulaAlias,
		NestedJoin,
		Distinct,
		Count_Distinct,
		PredictTrue,
		EquiInnerJoin,
		SemiAntiJoinIN,
		SemiAntiJoinEXISTS,
		FunctionSubstitute,
		CoreFunctionSubstitute,
		RemoveDistinctIfColumnUnique,
		StrExprOrderBy,
		WrapSubExpr,
		ConcatFlatten,
		ExpandAsterisk,
		AnonymousAlias,
		ReplaceAliasInGroupBy,
		ReplaceAliasInOrderBy,
		ReplaceByAliasInGroupBy,
		ReplaceByAliasInOrderBy,
		DummyTable,
		ResolveObjectNames,
		EmptyGroupBy,
		FullOuterJoin,
		ReplaceAliasInProjection,
		ReplaceCaseWithNotIn,
		AnnotateTableName,
		ReplaceOrLogicalOperatorWithInClause
	}

	/// <summary>
	/// None is 0 and Full is 11. IQueryEvaluationResult.GetUnsupportedOperations uses these values
	/// as its keys.
	/// </summary>
	public enum OperationRank{
		None,
		Where,
		Join,
		Grouping,
		Having,
		OrderBy,
		Limit,
		Offset,
		SubSelect,
		Union,
		SelectListItem,
		Full
	}

	/// <summary>
	/// PIVOT is 0, so an unset PIVOTType reads as PIVOT.
	/// </summary>
	public enum PIVOTType{
		PIVOT,
		UNPIVOT
	}

	/// <summary>
	/// Complete is 0, so default(ResultInfo) is Complete, not None, and an unset result field reads
	/// as Complete.
	/// </summary>
	public enum ResultInfo{
		Complete,
		None,
		Partial
	}

	/// <summary>
	/// Asc is 0, so an unset SortOrder reads as ascending.
	/// </summary>
	public enum SortOrder{
		Asc,
		Desc
	}

	/// <summary>
	/// ADD_COLUMN is 0, so a default SqlAlterOptions value means adding a column.
	/// </summary>
	public enum SqlAlterOptions{
		ADD_COLUMN,
		ALTER_COLUMN,
		DROP_COLUMN,
		RENAME_COLUMN,
		RENAME_TABLE,
		ADD_FOREIGN_KEY,
		DROP_CONSTRAINT,
		ADD_CONSTRAINT
	}

	public enum SqlIntervalFieldTypes{
		YEAR,
		QUARTER,
		MONTH,
		WEEK,
		DAY,
		HOUR,
		MINUTE,
		SECOND,
		MILLISECOND,
		MICROSECOND
	}

	/// <summary>
	/// Unknown is 0, so a default SqlLogicalOperator is neither And nor Or.
	/// </summary>
	public enum SqlLogicalOperator{
		Unknown,
		And,
		Or
	}

	public enum SqlMergeOpType{
		MERGE_UPDATE,
		MERGE_INSERT,
		MERGE_DELETE
	}

	public enum SqlOperationType{
		CONCAT,
		PLUS,
		MINUS,
		MULTIPLY,
		DIVIDE,
		MODULUS,
		BitwiseAND
	}

	/// <summary>
	/// UNKNOWN is 0 and NULL is 1, so default(SqlValueType) is UNKNOWN, which is a different member
	/// from NULL.
	/// </summary>
	public enum SqlValueType{
		UNKNOWN,
		NULL,
		STRING,
		BOOLEAN,
		NUMBER,
		DATETIME,
		BINARY
	}

	public enum TableConstraintType{
		UNIQUE,
		PRIMARY_KEY,
		FOREIGN_KEY,
		CHECK
	}

	/// <summary>
	/// ITableMatch methods take one of these together with a SqlTable. default(TablePartType) is
	/// NestedJoin, not SimpleTable.
	/// </summary>
	public enum TablePartType{
		NestedJoin,
		NestedQuery,
		SimpleTable,
		JoinPart,
		CrossApply,
		Pivot,
		TVF
	}

	/// <summary>
	/// Kinds run from Identifier at 0 to Reference at 15, so an unset TokenKind reads as
	/// Identifier.
	/// </summary>
	public enum TokenKind{
		/**
		 * full/simple name identitifer, eg: n1.n2...nx
		 */
		Identifier, 
		/**
		 * bare identifier, eg: Name
		 */
		Keyword, 
		/**
		 * positional parameter, eg: $1, ?1
		 */
		Parameter, 
		/**
		 * single quoted string
		 */
		Str,
		/**
		 * un-quoted string (ref parameter etc)
		 */
		UnquotedStr,
		/**
		 * number, eg: 123, 9.02, .5, 1e-4
		 */
		Number,
		/**
		 * true, false
		 */
		Bool,
		/**
		 * eg: +,-,<>,=,<=>,>,>=,<,||,&&,!,|,&,^
		 */
		Operator,
		/**
		 * bare comment
		 */
		Comment,
		/**
		 * eg: (
		 */
		Open,
		/**
		 * eg: )
		 */
		Close,
		/**
		 * separator between table name and column name
		 */
		Dot,
		/**
		 * NULL
		 */
		Null,
		/**
		 * ODBC escape clause initiator
		 */
		ESCInitiator,
		/**
		 * ODBC escape clause terminator
		 */
		ESCTerminator,
		/**
		 * object reference, eg: %col, %tbl
		 */
		Reference
	}

	/// <summary>
	/// UNION is 0, so an unset UnionType means UNION and not UNION_ALL.
	/// </summary>
	public enum UnionType{
		UNION,
		UNION_ALL,
		EXCEPT,
		INTERSECT
	}

	/// <summary>
	/// UNBOUNDED_PRECEDING is 0, which makes it the default frame option.
	/// </summary>
	public enum WinFrameOptionType {
		UNBOUNDED_PRECEDING,
		UNBOUNDED_FOLLOWING,
		CURRENT_ROW,
		PRECEDING,
		FOLLOWING
	}

	/// <summary>
	/// ROWS is 0, so an unset WinFrameType reads as ROWS.
	/// </summary>
	public enum WinFrameType {
		ROWS,
		RANGE
	}
}
