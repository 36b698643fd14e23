/*
 * Declares only contracts: the interfaces here set the shapes through which connections,
 * statements, result sets, functions, formulas, logging and value conversion work with each other.
 * The signatures chain them. IDataAccess.CreateStatement yields an IDataStatement, which
 * PrepareQuery and ExecuteQuery take back, and ExecuteQuery returns an IResultSet that can
 * register INextPageWatcher objects. Function support runs from IDataConnection.RegisterFunction
 * and GetFunctionResolver through IFunctionResolver to IFunction, whose Prepare works on
 * IFunctionArg values. Every implementing class must supply every member, so a member added here
 * must be added to each implementer as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace EvdeFen.Sql{
	/// <summary>
	/// AddBatch takes a parsed query, with or without a QueryParameterCollection. ExecuteBatch
	/// returns one Int32 array. The index getters return an Int32 and an Exception separately for a
	/// position, so a count and an error can be read apart.
	/// </summary>
	public interface IBatchOperationMgr{
		void AddBatch(SqlParser query);
		void AddBatch(SqlParser query, QueryParameterCollection parameters);
		void ClearBatch();
		Int32[] ExecuteBatch();
		Int32 GetBatchAffectedRows(Int32 index);
		/// <summary>
		/// The error comes back as a returned Exception object rather than a thrown one, so a
		/// caller can inspect one index and still read the others.
		/// </summary>
		Exception GetBatchError(Int32 index);
		Int32 GetBatchCount();
	}

	/// <summary>
	/// Acquire hands out an IDataConnection for an edition string and a connection string, and the
	/// second overload adds a FormParameters value. ReleaseConn takes back a connection of that
	/// same interface type. ClearPool is keyed only by a connection string, the same kind given to
	/// Acquire, while ClearAll takes no key.
	/// </summary>
	public interface IConnectionPool{
		IDataConnection Acquire(String edition, String connectionString);
		IDataConnection Acquire(String edition, String connectionString, HubSpotConnector.FormParameters properties);
		void ReleaseConn(IDataConnection conn);
		void ClearPool(String connectionString);
		void ClearAll();
	}

	public interface IConvertibleObject{
		Object ConvertTo(Int32 dataType, Int32 scale);
	}

	/// <summary>
	/// GetNext returns another IDataAccess, so implementations can be linked one after another.
	/// Each metadata getter takes catalog, schema and name filters and returns an array of info
	/// objects.
	/// </summary>
	public interface IDataAccess{
		IDataAccess GetNext();
		Int32 GetIsolationLevel();
		Boolean GetAutoCommit();
		CatalogInfo[] GetCatalogs();
		SchemaInfo[] GetSchemas(String catalog);
		TableInfo[] GetTables(String catalog, String schema, String table, String[] types);
		ColumnInfo[] GetColumns(String catalog, String schema, String table);
		PrimaryKeyInfo[] GetPrimaryKeys(String catalog, String schema, String table);
		ForeignKeyInfo[] GetForeignKeys(String catalog, String schema, String table, Int32 keyType);
		IndexInfo[] GetIndexes(String catalog, String schema, String table);
		SpInfo[] GetProcedures(String catalog, String schema, String procedure);
		SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure);
		/// <summary>
		/// CreateStatement wraps a SQLQuery in an IDataStatement, and PrepareQuery returns a
		/// PreparedResult for it. ExecuteQuery takes that same statement with parameters and an
		/// Int32 behavior code and returns an IResultSet. CancelQuery also takes the statement, so
		/// a caller must keep the statement object to cancel it.
		/// </summary>
		IDataStatement CreateStatement(SQLQuery query);
		PreparedResult PrepareQuery(IDataStatement statement);
		IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, Int32 behavior);
		void TestConnection();
		void Connect();
		void Disconnect();
		void Reset();
		void SetAutoCommit(Boolean commitOption);
		void BeginTransaction();
		void CommitTransaction();
		void RollbackTransaction();
		void SetIsolationLevel(Int32 level);
		void CancelQuery(IDataStatement statement);
	}

	/// <summary>
	/// Unlike IDataAccess.GetTables, GetTables here takes no type filter, and views are read
	/// separately through GetViews.
	/// </summary>
	public interface IDataConnection{
		String GetCatalogName();
		String GetSchemaName();
		HubSpotConnector.SchemaList<String> ListConnectionPropertyNames();
		String GetConnectionProperty(String name);
		void SetConnectionProperty(String name, String value);
		CatalogInfo[] GetCatalogs();
		SchemaInfo[] GetSchemas(String catalog);
		TableInfo[] GetTables(String catalog, String schema, String table);
		TableInfo[] GetViews(String catalog, String schema, String view);
		ColumnInfo[] GetColumns(String catalog, String schema, String table);
		SpInfo[] GetProcedures(String catalog, String schema, String procedure);
		SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure);
		/// <summary>
		/// The result is Object for every DbOptions key, so the caller must know the type behind
		/// the option it asks for and cast it.
		/// </summary>
		Object GetDbOption(DbOptions option);
		void RegisterFunction(IFunction function);
		/// <summary>
		/// The resolver is requested with a SqlStatement argument. Both RegisterFunction here and
		/// IFunctionResolver.Register take an IFunction.
		/// </summary>
		IFunctionResolver GetFunctionResolver(SqlStatement statement);
		ILogger GetLogger();
	}

	public interface IDataMetadata{
		ColumnInfo[] GetColumnMetadata(String catalog, String schema, String table);
		TableInfo[] GetTableMetadata(String catalog, String schema, String table);
		TableInfo[] GetViewMetadata(String catalog, String schema, String table);
	}

	/// <summary>
	/// Query, parameters, timeout, pass-through flag and threading flag each come as a getter and
	/// setter pair. GetConnection leads back to the IDataConnection.
	/// </summary>
	public interface IDataStatement{
		IDataConnection GetConnection();
		String GetUserStatementId();
		Int32 GetTimeout();
		void SetTimeout(Int32 timeout);
		Boolean GetQueryPassThrough();
		void SetQueryPassThrough(Boolean passThrough);
		SQLQuery GetQuery();
		void SetQuery(SQLQuery query);
		QueryParameterCollection GetQueryParameters();
		void SetQueryParameters(QueryParameterCollection parameters);
		void Close();
		void SetDisableThreading(Boolean disableThreading);
		Boolean GetDisableThreading();
	}

	public interface IDataTypeExtension{
		void SetPlatform(String value);
		DataTypeInfo[] GetSupportedDataTypes();
		String GetDataTypeName(ColumnInfo info);
		Boolean CanConvertTo(ColumnInfo info, Int32 type);
		Object ConvertTo(Object orgValue, ColumnInfo info, Int32 dataType);
	}

	public interface IExtraInfo{
		String GetExtraInfo(String infoName);
		String[] ListExtraInfoNames();
	}

	/// <summary>
	/// IFormulaBuilder.Build turns a SqlExpression into an IFormula. The IFormula is evaluated
	/// against a FormulaEvaluationContext and the current IResultSet, and it can report its
	/// IFunction and result type for that context.
	/// </summary>
	public interface IFormula{
		Object Evaluate(FormulaEvaluationContext ctx, IResultSet rs);
		ResultDataType GetResultDataType(FormulaEvaluationContext ctx);
		IFunction GetFunction(FormulaEvaluationContext ctx);
		Boolean ResultIsConstant();
	}

	public interface IFormulaBuilder{
		IFormula Build(SqlExpression expr);
	}

	/// <summary>
	/// Evaluate receives the arguments as an Object array, and GetMinArgs and GetMaxArgs bound how
	/// many are accepted.
	/// </summary>
	public interface IFunction{
		Object Evaluate(FunctionEvaluationContext ctx, Object[] parameters);
		/// <summary>
		/// Prepare maps the argument array to one IFunctionArg. Each IFunctionArg has a ColumnInfo
		/// getter for a dynamic binding and a SqlValue getter for a static one.
		/// </summary>
		IFunctionArg Prepare(IFunctionArg[] args);
		String GetName();
		Int32 GetReturnDataType();
		Int32 GetMaxArgs();
		Int32 GetMinArgs();
		Boolean IsServerSideFunction();
		Boolean IsAggregateFunction();
		Boolean IsPreEvaluatable();
	}

	public interface IFunctionArg{
		ColumnInfo GetDynamicBinding();
		SqlValue GetStaticBinding();
	}

	public interface IFunctionResolver{
		IFunction ResolveFunction(SqlFormulaColumn formula);
		IFunction Lookup(String name, Int32 searchOption, String resolvesFunctionBehavior);
		void Register(IFunction function);
		Boolean IsServerSideFunction(SqlTable table, SqlFormulaColumn formula);
	}

	/// <summary>
	/// Every Log overload starts with a level and a code, then takes the message as a string, a
	/// byte array, a byte array with offset and length, or a format with String arguments. Each
	/// form has a twin that adds module and subModule strings.
	/// </summary>
	public interface ILogger{
		void Log(Int32 logLevel, String code, String message);
		void Log(Int32 logLevel, String code, String message, String module, String subModule);
		void Log(Int32 logLevel, String code, Byte[] message);
		void Log(Int32 logLevel, String code, Byte[] message, String module, String subModule);
		void Log(Int32 logLevel, String code, Byte[] message, Int32 offset, Int32 length);
		void Log(Int32 logLevel, String code, Byte[] message, Int32 offset, Int32 length, String module, String subModule);
		void Log(Int32 logLevel, String code, String format, String[] args);
		void Log(Int32 logLevel, String code, String format, String[] args, String module, String subModule);
		void LogException(Int32 verbosity, String code, Exception ex);
	}

	public interface IMultipleResultSet{
		Boolean NextResult();
		Boolean IsSPResult();
	}

	/// <summary>
	/// Watchers are registered through IResultSet.AddNextPageWatcher. OnPageEnd receives a PageInfo
	/// for the next page.
	/// </summary>
	public interface INextPageWatcher{
		void OnNextPage(Object sender);
		void OnPageEnd(PageInfo nextPage);
	}

	public interface IPageResult{
		Boolean SetIndexWithinPage(Int32 idx);
		Int32 GetRowsInPage();
		void SetCacheSize(Int32 size);
		Int32 GetCacheSize();
		Boolean MoveToFirstPage();
		Boolean NextPage();
		Boolean IsPagingSupport();
	}

	public interface IProviderOptionsExtension{
		void Initialize();
		IDataConnection GetDataConnection();
		Object GetConfig(DbOptions dboption);
	}

	/// <summary>
	/// CanExecute and CanExecuteCUD both return an IQueryEvaluationResult. From it, GetResultInfo
	/// yields Complete, None or Partial, and GetExecutableQuery yields a SQLQuery.
	/// </summary>
	public interface IQueryEvaluation{
		IQueryEvaluationResult CanExecute(SQLQuery query);
		IQueryEvaluationResult CanExecuteCUD(SQLQuery query);
		IDataConnection GetConnection();
		void SetConnection(IDataConnection connection);
	}

	public interface IQueryEvaluationResult{
		ResultInfo GetResultInfo();
		SQLQuery GetExecutableQuery();
		HubSpotConnector.SchemaList<Object> GetUnsupportedElements();
		/// <summary>
		/// Unsupported operations are grouped by OperationRank, with each key mapping to a
		/// SchemaList of Object.
		/// </summary>
		HubSpotConnector.LookupTable<OperationRank, HubSpotConnector.SchemaList<Object>> GetUnsupportedOperations();
		HubSpotConnector.LookupTable<Object, Object> GetExecutionTips();
	}

	public interface IRelationalDataAccess{
		IResultSet GetRelationalCatalogs(String catalogName);
		IResultSet GetRelationalUsers(String userName);
		void ChangeCatalog(String catalogName);
	}

	public interface IResultSet{
		Boolean Previous();
		Boolean Next();
		Boolean Absolute(Int32 row);
		void Close();
		ColumnInfo[] GetMetadata();
		Object GetValue(Int32 colIndex);
		Object GetValue(Int32 colIndex, Int32 dataType);
		Int32 GetColumnCount();
		Int32 GetRowsAffected();
		void AddNextPageWatcher(INextPageWatcher watcher);
	}

	public interface ISPResultSet{
		SpParameterInfo[] GetOutputParameters();
		Object GetOutputValue(String parameterName, Int32 dataType);
		Object GetReturnValue(Int32 dataType);
	}

	/// <summary>
	/// Clone returns Object, so callers cast the copy back themselves.
	/// </summary>
	public interface ISqlCloneable{
		Object Clone();
	}

	/// <summary>
	/// Accept receives an ISqlQueryVisitor, and the visitor has one Visit overload each for
	/// SqlTable, SqlStatement, SqlColumn and SqlConditionNode. The overload is picked by the
	/// argument's static type.
	/// </summary>
	public interface ISqlElement{
		void Accept(ISqlQueryVisitor visitor);
	}

	/// <summary>
	/// The constraint limits T to ISqlElement types.
	/// </summary>
	public interface ISqlElementComparable<T> where T : ISqlElement
	{
		int CompareTo(T o);
	}

	public interface ISqlExprEvaluator{
		SqlValue Evaluate(SqlExpression expr);
	}

	public interface ISqlQueryVisitor{
		void Visit(SqlTable table);
		void Visit(SqlStatement stmt);
		void Visit(SqlColumn column);
		void Visit(SqlConditionNode criteria);
	}

	public interface ISubStatementSupport{
		IDataStatement GetOriginalStatement();
	}

	public interface ISupportClose{
		void Close();
	}

	public interface ISupportConnection{
		void SetConnection(IDataConnection conn);
		IDataConnection GetConnection();
	}

	public interface ITableMatch{
		SqlTable Create(SqlTable t, TablePartType type);
		Boolean Accept(SqlTable t, TablePartType type);
		Boolean Unwind(SqlTable t, TablePartType type);
	}

	public interface ITableTypeExtension{
		String[] GetTableTypes();
		String[] GetViewTypes();
	}

	public interface IValueComparer{
		Boolean Compare(Object left, Object right, ComparisonType comparison);
	}

	/// <summary>
	/// Each getter takes a second argument of its own return type, named as the value for null, so
	/// the caller picks the result for that case.
	/// </summary>
	public interface IValueConverter{
		String GetValueAsString(Object objVal, String nullValue);
		Int64 GetValueAsLong(Object objVal, Int64 nullVal);
		Int32 GetValueAsInt(Object objVal, Int32 nullVal);
		Int16 GetValueAsShort(Object objVal, Int16 nullVal);
		Byte GetValueAsByte(Object objVal, Byte nullVal);
		Boolean GetValueAsBoolean(Object objVal, Boolean nullVal);
		Double GetValueAsDouble(Object objVal, Double nullVal);
		Single GetValueAsFloat(Object objVal, Single nullVal);
		Decimal GetValueAsDecimal(Object objVal, Decimal nullVal);
		HubSpotConnector.RsbDateTime GetValueAsRSBDateTime(Object objVal, HubSpotConnector.RsbDateTime nullVal);
		/// <summary>
		/// This is the untyped form. It takes the same data type code and scale pair that
		/// IConvertibleObject.ConvertTo takes, plus an Object fallback.
		/// </summary>
		Object GetValueAsObject(Object objVal, Int32 dataType, Int32 scale, Object nullValue);
	}

	public interface IWarningsSupport{
		List<SQLWarning> GetWarnings();
		void ClearWarnings();
	}
}
