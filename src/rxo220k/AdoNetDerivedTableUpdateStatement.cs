/*
 * Runs an UPDATE whose target rows are found by a SELECT: it reads the key columns (and any source
 * columns) of the matching rows, then issues updates keyed on those values. Prepare resolves the
 * table, caches table metadata and sets m_type; GetCloseCursorOption classifies the statement as
 * 0, 1 or 2 and, as a side effect, sets hasSqlGeneralColumn. GetResultSet reads both: 0 is
 * delegated, 1 stages the fetched rows in the context's SchemaMap and emits one UPDATE ... (SELECT
 * ... FROM temp table), and any other value runs one UPDATE per fetched row. A literal path
 * handles SET values that are plain values, and a column-to-column path handles SET values taken
 * from other columns or formulas. Per-row WHERE clauses bind key values as numbered parameters
 * placed after the caller's own parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvdeFen.Sql;

namespace rxo220k
{

/// <summary>
/// UPDATE statement that is carried out through a key-fetching SELECT; the shared state (ctx,
/// context, table, query, m_type) lives in AdoNetStatement.
/// </summary>
internal class AdoNetDerivedTableUpdateStatement : AdoNetStatement
{
  /// <summary>
  /// Key looked up in a ColumnInfo's extra info; its value is parsed as a boolean, defaulting to
  /// false, and marks a non-key column that may appear in a covering WHERE clause.
  /// </summary>
  public static string IsValidInWhere = "IsValidInWhere";
  /// <summary>
  /// Set to true in GetCloseCursorOption when any SET value is a column or formula, and never set
  /// back to false in this class; GetResultSet uses it to choose the column-to-column path.
  /// </summary>
  private bool hasSqlGeneralColumn;

  public AdoNetDerivedTableUpdateStatement()
  {
    // Holds an option name, not a value; ExecuteUpdateBulkUsingLiteral reads that option from ctx
    // and compares the result with "BULK".
    m_startCursor = DbOptions.UpdateOptimizationBehavior;
  }

  /// <summary>
  /// Returns the update result: it first runs the key-fetching SELECT, then hands the open reader
  /// to the bulk or per-row update method that consumes its rows.
  /// </summary>
  protected internal override IResultSet GetResultSet()
  {
    // Type 0 needs no key-fetching SELECT, so no reader is opened and the finally block has
    // nothing to close.
    if (m_type == 0)
    {
      return ExecuteNoChange();
    }
    IResultSet resultSet = null;
    try
    {
      // Column or formula SET values require the SELECT to fetch those source values along with
      // the keys, so both steps switch to the column-to-column variants.
      if (hasSqlGeneralColumn)
      {
        resultSet = ExecuteUpdateUsingColumnToColumn();
        // Type 1 stages all rows for a single batch UPDATE; any other nonzero type updates row by
        // row with no pre-read row (null).
        if (m_type == 1)
        {
          return ExecuteUpdateBulkUsingColumnToColumn(resultSet);
        }
        return ExecuteUpdateUsingColumnToColumn(resultSet, null);
      }
      resultSet = ExecuteUpdateUsingLiteral();
      if (m_type == 1)
      {
        return ExecuteUpdateBulkUsingLiteral(resultSet);
      }
      return ExecuteUpdateUsingLiteral(resultSet, null);
    }
    finally
    {
      // The update methods have finished reading from the reader by this point, so it is closed
      // here even when they throw.
      resultSet?.Close();
    }
  }

  protected internal override void ValidateStatement()
  {
    base.ValidateStatement();
    // Rejects the statement only when operation checks are on, the provider refuses Update, and
    // the parsed statement really is an UPDATE.
    if (checkAllowedOperations && !ctx.Allows(OperationType.Update) && context.GetUpdate() != null)
    {
      throw Errors.Create("UpdateStatement", "The provider does not allow the \"{0}\" operation.", new object[] { "UPDATE" });
    }
  }

  /// <summary>
  /// Pairs a parsed key-fetching SELECT with the parameter collection to bind when it runs.
  /// </summary>
  internal sealed class ExecuteUpdateResult
  {
    private SqlParser m_sqlParser;
    private QueryParameterCollection m_params;

    public ExecuteUpdateResult(SqlParser sqlParser, QueryParameterCollection parameterCollection)
    {
      m_sqlParser = sqlParser;
      m_params = parameterCollection;
    }

    public SqlParser GetSqlParser()
    {
      return m_sqlParser;
    }

    public QueryParameterCollection GetParameters()
    {
      return m_params;
    }
  }

  /// <summary>
  /// Runs once per prepared ctx. The table must be resolved and the metadata map loaded before the
  /// SET columns are qualified. Reprepare follows for bulk mode, then optional type checks on the
  /// WHERE clause; m_type is computed only when non-key WHERE columns are allowed.
  /// </summary>
  protected internal override void Prepare()
  {
    if (!ctx.IsPrepared())
    {
      InvariantChecks();
      // table is assigned only when a range can be populated; later methods that call
      // table.GetName() rely on it being set.
      if (CanPopulateRange())
      {
        table = ResolveTable();
      }
      // Loaded lazily and cached in the field; GetCloseCursorOption and the non-key check below
      // reuse it instead of fetching again.
      if (tableMetadataMap == null)
      {
        tableMetadataMap = ctx.GetTableMetadataMap(context.GetStatement());
      }
      FindQualifiedNameForUpdateSetClause(ctx, context.GetUpdate(), tableMetadataMap);
      if (doBulk)
      {
        Reprepare();
      }
      if (ctx.AsBoolean(DbOptions.ValidateColumnType, false))
      {
        ValidateColumnTypeInWhereClause(context.GetUpdate(), GetColumnInfos(GetTableMetadata()));
      }
      // The option defaults to true. When it is false, the WHERE clause goes through
      // HeavyWeightStarPredicateModifier, the statement is reprepared only if Modify reports a
      // change, and m_type is left as it was.
      if (!ctx.GetBoolean("AllowNonKeyColumnInWhereClause", true))
      {
        if (tableMetadataMap == null)
        {
          tableMetadataMap = ctx.GetTableMetadataMap(context.GetStatement());
        }
        if (new HeavyWeightStarPredicateModifier(tableMetadataMap, ResolveTable(), true).Modify(context))
        {
          Reprepare(context);
        }
      }
      else
      {
        // Reached only when non-key WHERE columns are allowed; this value drives the branches in
        // GetResultSet.
        m_type = CalculateNeedsUpdateType();
      }
    }
  }

  /// <summary>
  /// Pass-through override; the behaviour is entirely the base class's.
  /// </summary>
  public override bool CanPopulateRange()
  {
    return base.CanPopulateRange();
  }

  /// <summary>
  /// Pass-through override; the behaviour is entirely the base class's.
  /// </summary>
  public override void PopulateRange(SqlParser range)
  {
    base.PopulateRange(range);
  }

  /// <summary>
  /// True only for an UPDATE that carries a SELECT; a plain UPDATE gives false.
  /// </summary>
  protected internal override bool HasUpdate()
  {
    return context != null && context.GetUpdate() != null && context.GetUpdate().GetSelect() != null;
  }

  /// <summary>
  /// Uses the same null chain as HasUpdate, so it returns the SELECT's table only when HasUpdate
  /// would be true, and null otherwise.
  /// </summary>
  protected internal override SqlTable GetTable()
  {
    if (context != null && context.GetUpdate() != null && context.GetUpdate().GetSelect() != null)
    {
      return context.GetUpdate().GetSelect().GetTable();
    }
    return null;
  }

  /// <summary>
  /// Bulk is allowed when the BatchOperationMode option equals "General" (case-insensitive) or the
  /// statement's query mode matches "BULK_UPDATE".
  /// </summary>
  protected internal override bool AllowBulk()
  {
    return StringHelper.EqualsIgnoreCase("General", ctx.GetString(DbOptions.BatchOperationMode)) || StringHelper.Matches(ctx.GetQueryMode(context.GetStatement()), "BULK_UPDATE");
  }

  /// <summary>
  /// Builds the batch statement for rows staged in the SchemaMap. The column list is whatever
  /// BuildColumns renders for the SET columns, followed by each key column in brackets, using its
  /// alias when it has one. Example: SET columns rendered as "a, b" and key id give UPDATE T (a, b,
  /// [id]) (SELECT a, b, [id] FROM &lt;temp table of T&gt;).
  /// </summary>
  protected internal override string CreateBatchUpdateQuery(SqlCollection<SqlColumn> updateColumns, ColumnInfo[] columnInfoArray)
  {
    SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
    string text = sqlBuilder.BuildColumns(updateColumns);
    StringBuilder stringBuilder = new StringBuilder(text);
    ColumnInfo[] array = columnInfoArray;
    foreach (ColumnInfo columnInfo in array)
    {
      stringBuilder.Append(", [").Append((!string.IsNullOrEmpty(columnInfo.GetColumnAlias())) ? columnInfo.GetColumnAlias() : columnInfo.GetColumnName()).Append("]");
    }
    text = stringBuilder.ToString();
    // Resets the builder so that the column text captured above can be inserted twice into the
    // final statement.
    stringBuilder.Length = 0;
    // The temp table is derived from the same table under which ExecuteUpdateBulk* registered its
    // schema and rows in the SchemaMap.
    string sqlString = sqlBuilder.BuildTable(table);
    stringBuilder.Append("UPDATE ").Append(sqlString).Append(" (")
            .Append(text)
            .Append(") (SELECT ")
            .Append(text)
            .Append(" FROM ")
            .Append(sqlBuilder.BuildTable(SqlUtilities.BuildTempTable(table)))
            .Append(")");
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Returns 0 when the statement can run as written: no table name; keyless updates are allowed
  /// and either the provider supports IN or the criteria contain no IN; the authorizer gives the
  /// default result info; or the WHERE clause covers the keys exactly. Otherwise it returns 2 for
  /// BatchOperationMode "General", 1 when AllowBulk holds, and 2 in all other cases.
  /// </summary>
  protected internal override int GetCloseCursorOption(IDataMetadata tableMetadata, SqlStatement statement)
  {
    if (table == null || string.IsNullOrEmpty(table.GetName()))
    {
      return 0;
    }
    if (ctx.AsBoolean(DbOptions.AllowUpdatesWithoutKey, false) && (ctx.Supports("in") || !ContainsInCondition(statement.GetCriteria())))
    {
      return 0;
    }
    // A default result info from the authorizer ends the check with 0, before hasSqlGeneralColumn
    // is computed below.
    IQueryEvaluationResult queryEvaluationResult = ctx.GetAuthorizer().CanExecuteCUD(new SQLQuery(context, queryState, null, null));
    if (queryEvaluationResult.GetResultInfo() == default)
    {
      return 0;
    }
    SqlUpdateStatement update = context.GetUpdate();
    SqlCollection<SqlColumn> sqlCollection;
    SqlCollection<SqlColumn> sqlCollection2;
    // Side effect read later by GetResultSet: the flag is set on the first SET value that is a
    // column or formula, and the loop stops there.
    if (update != null)
    {
      SqlCollection<SqlColumn> columns = update.GetColumns();
      if (columns != null)
      {
        for (int i = 0; i < columns.Size(); i++)
        {
          EvdeFen.Sql.SqlExpression valueExpr = columns.Get(i).GetValueExpr();
          if (valueExpr is SqlGeneralColumn || valueExpr is SqlFormulaColumn)
          {
            hasSqlGeneralColumn = true;
            break;
          }
        }
      }
    }
    sqlCollection = new SqlCollection<SqlColumn>();
    sqlCollection2 = new SqlCollection<SqlColumn>();
    // Splits the table columns into key columns and non-key columns flagged IsValidInWhere; a key
    // column never lands in the second list.
    ColumnInfo[] array = GetColumnInfos(tableMetadata);
    foreach (ColumnInfo columnInfo in array)
    {
      string columnName = columnInfo.GetColumnName();
      bool flag = StringHelper.ParseBoolean(columnInfo.GetExtraInfo(IsValidInWhere), false);
      if (columnInfo.GetIsKey())
      {
        sqlCollection.Add(new SqlGeneralColumn(columnName, columnName));
      }
      else if (flag)
      {
        sqlCollection2.Add(new SqlGeneralColumn(columnName, columnName));
      }
    }
    EvdeFen.Sql.SqlConditionNode criteria = statement.GetCriteria();
    // The covering test is skipped when any SET value is a column, because those values must be
    // fetched first. On a match, the key columns are validated against the WHERE clause, which can
    // throw error 405.
    if (!hasSqlGeneralColumn && IsCoveringClause(criteria, sqlCollection, sqlCollection2))
    {
      if (tableMetadataMap == null)
      {
        tableMetadataMap = ctx.GetTableMetadataMap(context.GetStatement());
      }
      ValidateKeyColumnsInWhere(context.GetUpdate(), tableMetadataMap);
      return 0;
    }
    // "General" is checked before AllowBulk, which would also return true for it, so "General"
    // always yields 2.
    if (StringHelper.EqualsIgnoreCase("General", ctx.GetString(DbOptions.BatchOperationMode)))
    {
      return 2;
    }
    if (AllowBulk())
    {
      return 1;
    }
    return 2;
  }

  /// <summary>
  /// Caches the literal mode; 0 means "not yet computed", so a formatter result of 0 is recomputed
  /// on every call.
  /// </summary>
  protected internal override int GetLiteralMode()
  {
    if (literalMode == 0)
    {
      literalMode = LiteralFormatter.GetMode(ctx, 2);
    }
    return literalMode;
  }

  /// <summary>
  /// Renders the UPDATE ... SET part with the criteria removed; ExecuteUpdateUsingLiteral appends
  /// its own " WHERE " plus key conditions for each row.
  /// </summary>
  protected internal virtual string CreateBasicUpdateTableFromValues(SqlCollection<SqlColumn> sqlCollection)
  {
    SqlUpdateStatement update = GetKnownStatement().GetUpdate();
    SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
    sqlBuilder.SetUpdateStatement(update);
    sqlBuilder.SetUpdateColumns(sqlCollection);
    sqlBuilder.SetCriteria(null);
    return sqlBuilder.Build();
  }

  /// <summary>
  /// Builds the key-fetching SELECT: the given columns, taken from the UPDATE's FROM tables when
  /// there are any and from table otherwise, filtered by the original WHERE criteria. An empty
  /// column list throws because rows cannot be identified without a key.
  /// </summary>
  protected internal virtual string BuildConstructTableSelectColumnBasicSql(SqlCollection<SqlColumn> sqlCollection)
  {
    if (sqlCollection.Size() == 0)
    {
      throw new Exception("This update, delete or upsert operation requires a primary key.");
    }
    EvdeFen.Sql.SqlConditionNode criteria = GetKnownStatement().GetStatement().GetCriteria();
    SqlSelectStatement sqlSelectStatement = new SqlSelectStatement((Dialect)null);
    sqlSelectStatement.SetColumns(sqlCollection);
    SqlUpdateStatement update = context.GetUpdate();
    if (update != null && update.GetFromClause() != null && update.GetFromClause().Size() > 0)
    {
      sqlSelectStatement.SetTables(update.GetFromClause());
    }
    else
    {
      sqlSelectStatement.SetTable(table);
    }
    if (criteria != null)
    {
      sqlSelectStatement.SetCriteria(criteria);
    }
    SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
    sqlBuilder.SetStatement(sqlSelectStatement);
    return sqlBuilder.Build();
  }

  /// <summary>
  /// Searches the criteria tree depth-first: SqlCondition nodes are searched on both sides, a
  /// SqlCriteria with operator IN returns true, and any other node, including null, returns false.
  /// </summary>
  private bool ContainsInCondition(EvdeFen.Sql.SqlExpression criteria)
  {
    if (criteria is SqlCondition sqlCondition)
    {
      if (ContainsInCondition(sqlCondition.GetLeft()))
      {
        return true;
      }
      if (ContainsInCondition(sqlCondition.GetRight()))
      {
        return true;
      }
    }
    else if (criteria is SqlCriteria sqlCriteria && sqlCriteria.GetOperator() == ComparisonType.IN)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Runs the key-fetching SELECT chosen by GetSqlStatementAndParameters with the parameters that
  /// method paired with it.
  /// </summary>
  private IResultSet ExecuteUpdateUsingLiteral()
  {
    ExecuteUpdateResult sqlStatementAndParameters = GetSqlStatementAndParameters();
    return ExecuteQuery(sqlStatementAndParameters.GetSqlParser(), sqlStatementAndParameters.GetParameters());
  }

  /// <summary>
  /// The SELECT list is the column and formula SET values in SET order, followed by each key column
  /// qualified by its table. Literal SET values are left out. Example: SET a = b, c = 5 with key id
  /// selects b, T.id. The per-row and bulk column-to-column methods depend on this order: leading
  /// values feed SET placeholders or empty slots, and trailing values are keys.
  /// </summary>
  private IResultSet ExecuteUpdateUsingColumnToColumn()
  {
    SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
    SqlCollection<SqlColumn> columns = context.GetStatement().GetColumns();
    for (int i = 0; i < columns.Size(); i++)
    {
      EvdeFen.Sql.SqlExpression valueExpr = columns.Get(i).GetValueExpr();
      if (valueExpr is SqlGeneralColumn generalColumn)
      {
        sqlCollection.Add(generalColumn);
      }
      else if (valueExpr is SqlFormulaColumn formulaColumn)
      {
        sqlCollection.Add(formulaColumn);
      }
    }
    ColumnInfo[] metadata = GetColumnInfos(GetTableMetadata());
    foreach (ColumnInfo columnInfo in metadata)
    {
      string text = columnInfo.GetColumnName();
      if (columnInfo.GetIsKey())
      {
        SqlTable innerTable = GetQualifiedTable(columnInfo);
        // A key column whose table cannot be found in the FROM clause or its joins stops the
        // update here.
        if (innerTable == null)
        {
          throw Errors.Create("Update", "The table [{0}] does not exist.", new object[] { columnInfo.GetTableName() });
        }
        sqlCollection.Add(new SqlGeneralColumn(innerTable, text, text));
      }
    }
    string sqlString = BuildConstructTableSelectColumnBasicSql(sqlCollection);
    return ExecuteQuery(SqlParser.Parse(sqlString), query);
  }

  /// <summary>
  /// Returns the first FROM-clause table, in order, that holds the column's table; without a FROM
  /// clause it searches table. A FROM clause with no match gives null.
  /// </summary>
  private EvdeFen.Sql.SqlTable GetQualifiedTable(ColumnInfo columnInfo)
  {
    SqlCollection<SqlTable> fromClause = context.GetUpdate().GetFromClause();
    if (fromClause != null && fromClause.Size() > 0)
    {
      for (int i = 0; i < fromClause.Size(); i++)
      {
        SqlTable qualifiedTable = GetQualifiedTable(fromClause.Get(i), columnInfo);
        if (qualifiedTable != null)
        {
          return qualifiedTable;
        }
      }
    }
    else
    {
      return GetQualifiedTable(table, columnInfo);
    }
    return null;
  }

  /// <summary>
  /// Depth-first, case-insensitive match on table name: first the table itself, then its join
  /// target, then its nested join. Null input gives null.
  /// </summary>
  private EvdeFen.Sql.SqlTable GetQualifiedTable(EvdeFen.Sql.SqlTable innerTable, ColumnInfo columnInfo)
  {
    if (innerTable == null)
    {
      return null;
    }
    if (StringHelper.EqualsIgnoreCase(innerTable.GetName(), columnInfo.GetTableName()))
    {
      return innerTable;
    }
    EvdeFen.Sql.SqlTable qualifiedTable;
    SqlJoin join = innerTable.GetJoin();
    if (join != null && join.GetTable() != null)
    {
      qualifiedTable = GetQualifiedTable(join.GetTable(), columnInfo);
      if (qualifiedTable != null)
      {
        return qualifiedTable;
      }
    }
    if (innerTable.GetNestedJoin() != null)
    {
      qualifiedTable = GetQualifiedTable(innerTable.GetNestedJoin(), columnInfo);
      if (qualifiedTable != null)
      {
        return qualifiedTable;
      }
    }
    return null;
  }

  /// <summary>
  /// Chooses the key-fetching SELECT. When the whole WHERE is a single "col IN (...)" and col is
  /// the only key column returned by the populator, the SELECT reads from the IN list or subquery
  /// instead of the table. Otherwise it uses the basic SELECT with the caller's parameters.
  /// </summary>
  private ExecuteUpdateResult GetSqlStatementAndParameters()
  {
    SqlCollection<SqlColumn> sqlCollection = ((SqlVariableWhereClausePopulator)stmt.GetInstance(typeof(SqlVariableWhereClausePopulator))).RetrieveColumns(GetTableMetadata(), this);
    EvdeFen.Sql.SqlConditionNode criteria = context.GetStatement().GetCriteria();
    // Only a top-level IN criterion qualifies; an IN nested under AND or OR falls through to the
    // basic SELECT.
    if (criteria != null && criteria is SqlCriteria sqlCriteria && sqlCriteria.GetLeft() is SqlGeneralColumn sqlGeneralColumn && sqlCriteria.GetOperator() == ComparisonType.IN)
    {
      // The column-name comparison here uses Equals, so it is case-sensitive.
      if (sqlCollection.Size() == 1 && sqlGeneralColumn.GetColumnName().Equals(sqlCollection.Get(0).GetColumnName()))
      {
        string columnName = sqlCollection.Get(0).GetColumnName();
        EvdeFen.Sql.SqlExpression right = sqlCriteria.GetRight();
        if (right is SqlExpressionList expressionList)
        {
          return GetSqlStatementAndParametersEnumeratedList(expressionList, columnName);
        }
        if (right is SqlSubQueryExpression subQueryExpression)
        {
          return GetSqlStatementAndParametersSubQueryExpression(subQueryExpression, columnName);
        }
      }
    }
    return new ExecuteUpdateResult(SqlParser.Parse(BuildConstructTableSelectColumnBasicSql(sqlCollection)), query);
  }

  /// <summary>
  /// Wraps the IN list in a VALUES derived table with one column named columnName and one row per
  /// list item, aliased like table. Example: WHERE id IN (1, 2, 3) selects id from a three-row
  /// VALUES_DERIVED_TABLE. All caller parameters are passed along because list items may reference
  /// them.
  /// </summary>
  private ExecuteUpdateResult GetSqlStatementAndParametersEnumeratedList(SqlExpressionList valueRowList, string columnName)
  {
    SqlSelectStatement sqlSelectStatement = new SqlSelectStatement((Dialect)null);
    SqlCollection<EvdeFen.Sql.SqlExpression> sqlCollection = new SqlCollection<EvdeFen.Sql.SqlExpression>();
    foreach (EvdeFen.Sql.SqlExpression item in valueRowList.GetExprList())
    {
      sqlCollection.Add(item);
    }
    SqlCollection<EvdeFen.Sql.SqlExpression> newList = new SqlCollection<EvdeFen.Sql.SqlExpression>();
    newList.Add(new SqlGeneralColumn(columnName));
    SqlTableValues sqlTableValues = new SqlTableValues("VALUES_DERIVED_TABLE", table.GetAlias(), sqlCollection, newList);
    SqlTable sqlTable = new SqlTable(table.GetCatalog(), table.GetSchema(), "VALUES_DERIVED_TABLE", table.GetAlias(), null, null, null, sqlTableValues);
    SqlCollection<SqlColumn> sqlCollection2 = new SqlCollection<SqlColumn>();
    sqlCollection2.Add(new SqlGeneralColumn(sqlTable, columnName));
    sqlSelectStatement.SetTable(sqlTable);
    sqlSelectStatement.SetColumns(sqlCollection2);
    SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
    sqlBuilder.SetStatement(sqlSelectStatement);
    return new ExecuteUpdateResult(SqlParser.Parse(sqlBuilder.Build()), query);
  }

  /// <summary>
  /// Selects from the IN subquery nested under table's name, built from the first subquery column's
  /// alias and columnName. Only the parameters the subquery actually uses are bound, each found by
  /// name in query.
  /// </summary>
  private ExecuteUpdateResult GetSqlStatementAndParametersSubQueryExpression(SqlSubQueryExpression subQuery, string columnName)
  {
    SqlQueryStatement queryStatement = subQuery.GetQuery();
    SqlCollection<SqlColumn> columns = subQuery.GetQuery().GetColumns();
    // The subquery must expose a column, because its first column supplies the key values.
    if (columns == null || columns.Size() == 0)
    {
      throw Errors.Create("Core", "There should be at least one column for the IN criteria.", Array.Empty<object>());
    }
    SqlSelectStatement sqlSelectStatement = new SqlSelectStatement((Dialect)null);
    SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
    sqlCollection.Add(new SqlGeneralColumn(columns.Get(0).GetAlias(), columnName));
    sqlSelectStatement.SetColumns(sqlCollection);
    SqlTable sqlTable = new SqlTable(queryStatement, "NESTED_QUERY", table.GetName());
    sqlSelectStatement.SetTable(sqlTable);
    QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
    SqlCollection<SqlValueExpression> parameterList = queryStatement.GetParameterList();
    if (parameterList != null)
    {
      foreach (SqlValueExpression item in parameterList)
      {
        if (!item.IsParameter())
        {
          continue;
        }
        QueryParameter queryParameter = ParameterHelper.FindParameter(query, item.GetParameterName());
        // An unbound parameter is skipped, rather than raised, only when AllowUserVariables is on.
        if (queryParameter == null)
        {
          if (!stmt.GetBoolean("AllowUserVariables", false))
          {
            throw new FindParameterException("EvdeFenStatement", Errors.Format("Unable to bind the parameter: {0}.", new object[] { item.GetParameterName() }));
          }
        }
        else
        {
          queryParameterCollection.Add(queryParameter);
        }
      }
    }
    SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
    return new ExecuteUpdateResult(SqlParser.Parse(sqlBuilder.Build(sqlSelectStatement)), queryParameterCollection);
  }

  /// <summary>
  /// For a plain UPDATE or DELETE, this throws error 405 when there is no WHERE clause, the table
  /// has no key column, or any key column is not valid in WHERE. Statements that carry a SELECT,
  /// null inputs, and other statement types return without checking.
  /// </summary>
  private static void ValidateKeyColumnsInWhere(SqlStatement statement, JavaHashtable<string, ColumnInfoList> tables)
  {
    if (statement == null || tables == null)
    {
      return;
    }
    bool isUpdateSelect = statement is SqlUpdateStatement updateStatement && updateStatement.GetSelect() != null;
    bool isDeleteSelect = statement is SqlDeleteStatement deleteStatement && deleteStatement.GetSelect() != null;
    if (isUpdateSelect | isDeleteSelect)
    {
      return;
    }
    if (statement is SqlUpdateStatement || statement is SqlDeleteStatement)
    {
      // The map is keyed by lower-cased table name, so the lookup lower-cases the statement's
      // table name as well.
      ColumnInfoList columnInfoList = tables.Get(statement.GetTableName().ToLower());
      if (statement.GetCriteria() != null)
      {
        int keyCount = 0;
        bool allKeysValid = true;
        for (int j = 0; j < columnInfoList.Count(); j++)
        {
          if (columnInfoList.IsKey(j))
          {
            keyCount++;
            string columnName = columnInfoList.GetColumnName(j);
            if (!columnInfoList.IsValidInWhere(columnName))
            {
              allKeysValid = false;
              // Stops at the first invalid key; keyCount is then nonzero, but the flag alone
              // triggers the error below.
              break;
            }
          }
        }
        if (keyCount == 0 || !allKeysValid)
        {
          throw ErrorHelper.GetEvdeFenSqlException(405);
        }
      }
      else
      {
        throw ErrorHelper.GetEvdeFenSqlException(405);
      }
    }
  }

  /// <summary>
  /// Qualifies each SET column of a plain UPDATE using the table's column list. It does nothing for
  /// null inputs, for an UPDATE with a SELECT, or when the table is not in the map (looked up by
  /// lower-cased name).
  /// </summary>
  private static void FindQualifiedNameForUpdateSetClause(ProviderContext currentContext, SqlUpdateStatement updateStatement, JavaHashtable<string, ColumnInfoList> tables)
  {
    if (updateStatement == null || tables == null)
    {
      return;
    }
    if (updateStatement.GetSelect() != null)
    {
      return;
    }
    ColumnInfoList columnInfoList = tables.Get(updateStatement.GetTableName().ToLower());
    if (columnInfoList == null)
    {
      return;
    }
    foreach (SqlColumn column in updateStatement.GetColumns())
    {
      QualifyColumn(currentContext, column, columnInfoList);
    }
  }

  /// <summary>
  /// True when every SqlCondition node in the tree uses the given operator; leaves and null count
  /// as true. Example: with And, a = 1 AND (b = 2 OR c = 3) gives false.
  /// </summary>
  private static bool IsAllConjunctionCondition(EvdeFen.Sql.SqlExpression sqlExpression, SqlLogicalOperator sqlLogicalOperator)
  {
    if (sqlExpression is SqlCondition sqlCondition)
    {
      if (sqlCondition.GetLogicOp() != sqlLogicalOperator)
      {
        return false;
      }
      if (!IsAllConjunctionCondition(sqlCondition.GetLeft(), sqlLogicalOperator) || !IsAllConjunctionCondition(sqlCondition.GetRight(), sqlLogicalOperator))
      {
        return false;
      }
      return true;
    }
    return true;
  }

  /// <summary>
  /// True when every SqlCriteria leaf uses the given comparison; condition nodes are searched on
  /// both sides, and other node types are ignored. Example: with EQUAL, a = 1 AND b &gt; 2 gives
  /// false.
  /// </summary>
  private static bool IsAllEqualCriteria(EvdeFen.Sql.SqlExpression sqlExpression, EvdeFen.Sql.ComparisonType comparisonType)
  {
    if (sqlExpression is SqlCondition sqlCondition)
    {
      if (!IsAllEqualCriteria(sqlCondition.GetLeft(), comparisonType) || !IsAllEqualCriteria(sqlCondition.GetRight(), comparisonType))
      {
        return false;
      }
    }
    else if (sqlExpression is SqlCriteria sqlCriteria && sqlCriteria.GetOperator() != comparisonType)
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// True when the WHERE clause is only ANDed equalities, names every key column, and names nothing
  /// beyond keys and IsValidInWhere non-keys. Example: key id, valid non-key code: id = 1 AND code
  /// = 'x' gives 1 + 1 == 2, so true; id = 1 AND name = 'y' gives 1 + 0 != 2, so false.
  /// </summary>
  private bool IsCoveringClause(EvdeFen.Sql.SqlConditionNode criteria, SqlCollection<SqlColumn> keyColumns, SqlCollection<SqlColumn> nonKeyColumns)
  {
    if (!IsAllConjunctionCondition(criteria, EvdeFen.Sql.SqlLogicalOperator.And))
    {
      return false;
    }
    if (!IsAllEqualCriteria(criteria, ComparisonType.EQUAL))
    {
      return false;
    }
    // With no key columns, any ANDed-equality clause counts as covering.
    if (keyColumns.Size() == 0)
    {
      return true;
    }
    JavaArrayList<EvdeFen.Sql.SqlColumn> criteriaColumnList = CriteriaDependencyFinder.GetCriteriaColumnList(criteria);
    if (criteriaColumnList == null || criteriaColumnList.Size() == 0)
    {
      return false;
    }
    // Keyed by lower-cased name, so repeated or differently cased references to one column count
    // once in the size compared at the end.
    JavaHashtable<string, EvdeFen.Sql.SqlColumn> javaHashtable = new JavaHashtable<string, EvdeFen.Sql.SqlColumn>();
    using (JavaIterator<EvdeFen.Sql.SqlColumn> iterator = criteriaColumnList.Iterator())
    {
      while (iterator.MoveNext())
      {
        EvdeFen.Sql.SqlColumn sqlColumn = iterator.Current;
        string columnName = sqlColumn.GetColumnName();
        javaHashtable.Put(columnName.ToLower(), sqlColumn);
      }
    }
    foreach (SqlColumn sqlColumn2 in keyColumns)
    {
      if (!javaHashtable.ContainsKey(sqlColumn2.GetColumnName().ToLower()))
      {
        return false;
      }
    }
    int num = 0;
    foreach (SqlColumn sqlColumn3 in nonKeyColumns)
    {
      if (javaHashtable.ContainsKey(sqlColumn3.GetColumnName().ToLower()))
      {
        num++;
      }
    }
    return keyColumns.Size() + num == javaHashtable.Count();
  }

  /// <summary>
  /// Returns the non-key columns named in columns (case-insensitive), in metadata order, followed
  /// by every key column. Example: metadata [id(key), a, b, c] with columns {c, a} gives [a, c,
  /// id]; null columns give the keys only.
  /// </summary>
  private ColumnInfo[] MergeTableMetadata(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfoArray)
  {
    List<ColumnInfo> list = new List<ColumnInfo>();
    List<ColumnInfo> list2 = new List<ColumnInfo>();
    ColumnInfo[] array = columnInfoArray;
    foreach (ColumnInfo columnInfo in array)
    {
      if (columnInfo.GetIsKey())
      {
        list2.Add(columnInfo);
      }
      else
      {
        if (columns == null)
        {
          continue;
        }
        foreach (SqlColumn sqlColumn in columns)
        {
          if (IString.EqualsIgnoreCase(sqlColumn.GetColumnName(), columnInfo.GetColumnName()))
          {
            list.Add(columnInfo);
            break;
          }
        }
      }
    }
    list.AddRange(list2);
    return list.ToArray();
  }

  /// <summary>
  /// Builds the row template for the literal bulk path. Each SET value is encoded into the vector:
  /// a NULL value is formatted by literal mode, an unevaluable value becomes the text "NULL", and
  /// anything else uses the formatter. SET names are mapped lower-cased to 0..n-1, and result
  /// columns are mapped by alias or name, not lower-cased, to n onward. Example: SET a = 1, b =
  /// NULL with result column id gives a→0, b→1, id→2, and each row appends id's value.
  /// </summary>
  private void MergeTableAndColumnMetadata(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfoArray, ColumnIndexMap mappedColumns, JavaVector typeInfoMetadataList)
  {
    int num = 0;
    if (columns != null)
    {
      IColumnValueFormatter columnValueFormatter = ctx.GetColumnValueFormatter();
      foreach (SqlColumn sqlColumn in columns)
      {
        SqlValue sqlValue = sqlColumn.EvaluateValue();
        if (sqlValue != null)
        {
          if (SqlValueType.NULL == sqlValue.GetValueType())
          {
            typeInfoMetadataList.Add(LiteralFormatter.Format(null, GetLiteralMode()));
          }
          else
          {
            typeInfoMetadataList.Add(columnValueFormatter.Encode(sqlValue.GetOriginalValue()));
          }
        }
        else
        {
          typeInfoMetadataList.Add("NULL");
        }
        string key = sqlColumn.GetColumnName().ToLower();
        mappedColumns.Put(key, num++);
      }
    }
    if (columnInfoArray == null)
    {
      return;
    }
    foreach (ColumnInfo columnInfo in columnInfoArray)
    {
      string key2 = ((!string.IsNullOrEmpty(columnInfo.GetColumnAlias())) ? columnInfo.GetColumnAlias() : columnInfo.GetColumnName());
      mappedColumns.Put(key2, num++);
    }
  }

  /// <summary>
  /// The vector must already be sized, since slots are written by index. Literal SET values are
  /// filled in; column and formula SET values and all key slots stay null for
  /// ExecuteUpdateBulkUsingColumnToColumn to fill per row. Example: SET a = b, c = 5 with key id,
  /// size 3, gives [null, enc(5), null] and a→0, c→1, id→2.
  /// </summary>
  private void MergeTableAndColumnMetadataInPlace(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfoArray, ColumnIndexMap mappedColumns, JavaVector typeInfoMetadataList)
  {
    int num = 0;
    if (columns != null)
    {
      IColumnValueFormatter columnValueFormatter = ctx.GetColumnValueFormatter();
      for (int i = 0; i < columns.Size(); i++)
      {
        SqlColumn sqlColumn = columns.Get(i);
        string key = sqlColumn.GetColumnName().ToLower();
        mappedColumns.Put(key, num++);
        if (!(sqlColumn.GetValueExpr() is SqlGeneralColumn) && !(sqlColumn.GetValueExpr() is SqlFormulaColumn))
        {
          SqlValue sqlValue = sqlColumn.EvaluateValue();
          if (sqlValue != null)
          {
            if (SqlValueType.NULL == sqlValue.GetValueType())
            {
              typeInfoMetadataList.Set(i, LiteralFormatter.Format(null, GetLiteralMode()));
            }
            else
            {
              typeInfoMetadataList.Set(i, columnValueFormatter.Encode(sqlValue.GetOriginalValue()));
            }
          }
          else
          {
            typeInfoMetadataList.Set(i, "NULL");
          }
        }
      }
    }
    if (columnInfoArray == null)
    {
      return;
    }
    ColumnInfo[] array = columnInfoArray;
    foreach (ColumnInfo columnInfo in array)
    {
      // Key columns are mapped by plain name, without alias or lower-casing, in the same order as
      // their null slots.
      mappedColumns.Put(columnInfo.GetColumnName(), num++);
    }
  }

  /// <summary>
  /// Drops SET columns whose name matches, case-insensitively, the alias of a key column in the
  /// metadata, so keys are not rewritten. Returns null for null input or when nothing remains.
  /// Example: SET id = 5, a = 1 with key alias id keeps only a = 1.
  /// </summary>
  private SqlCollection<SqlColumn> GetNewUpdateColumns(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfoArray)
  {
    if (columns == null)
    {
      return null;
    }
    SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
    foreach (SqlColumn sqlColumn in columns)
    {
      string columnName = sqlColumn.GetColumnName();
      bool flag = false;
      ColumnInfo[] array = columnInfoArray;
      foreach (ColumnInfo columnInfo in array)
      {
        flag = columnInfo.GetIsKey() && IString.EqualsIgnoreCase(columnName, columnInfo.GetColumnAlias());
        if (flag)
        {
          break;
        }
      }
      if (!flag)
      {
        sqlCollection.Add(sqlColumn);
      }
    }
    if (sqlCollection.Size() == 0)
    {
      return null;
    }
    return sqlCollection;
  }

  /// <summary>
  /// Stages each fetched row in the SchemaMap under table, as the SET-value template plus the
  /// encoded key values, then chooses the outcome: no rows gives a count of 0; one row with the
  /// option named by m_startCursor not equal to "BULK" goes to the per-row update; otherwise the
  /// batch query runs. The finally block always empties the staged rows and the map.
  /// </summary>
  private IResultSet ExecuteUpdateBulkUsingLiteral(IResultSet resultSet)
  {
    SchemaMap schemaMap = ctx.GetSchemaMap();
    try
    {
      ColumnInfo[] columnInfoArray = resultSet.GetMetadata();
      SqlCollection<SqlColumn> sqlCollection;
      if (ctx.AsBoolean(DbOptions.AllowUpdateKeys, false))
      {
        sqlCollection = GetKnownStatement().GetStatement().GetColumns();
      }
      else
      {
        sqlCollection = GetNewUpdateColumns(GetKnownStatement().GetStatement().GetColumns(), columnInfoArray);
      }
      // The temp-table schema lists the SET columns before the keys, matching the value order in
      // each staged row.
      ColumnInfo[] columnInfoArray2 = MergeTableMetadata(sqlCollection, ctx.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName()));
      schemaMap.Add(table, columnInfoArray2);
      IColumnValueFormatter columnValueFormatter = ctx.GetColumnValueFormatter();
      ColumnIndexMap mappedColumns = new ColumnIndexMap();
      JavaVector javaVector = new JavaVector();
      MergeTableAndColumnMetadata(sqlCollection, columnInfoArray, mappedColumns, javaVector);
      List<object> javaVector2 = new List<object>();
      int num = 0;
      while (resultSet.Next())
      {
        javaVector2.Clear();
        IRow dataValueList = RowFactory.NewRow();
        dataValueList.SetDataHasBeenSet(true);
        // Each row starts from a copy of the template, so appended key values never leak into the
        // next row.
        JavaVector javaVector3 = (JavaVector)javaVector.Clone();
        for (int i = 0; i < resultSet.GetColumnCount(); i++)
        {
          object value = resultSet.GetValue(i);
          javaVector2.Add(value);
          string val = columnValueFormatter.Encode(value);
          javaVector3.Add(val);
        }
        dataValueList.SetColumnNameToIndexMap(mappedColumns);
        dataValueList.SetData(javaVector3);
        schemaMap.AddRow(table, dataValueList);
        num++;
      }
      if (num == 0)
      {
        return new ResultSetFactory(ctx, null).CreateResultSet(0).Build();
      }
      bool flag = StringHelper.EqualsIgnoreCase(ctx.GetString(m_startCursor), "BULK");
      if (num == 1 && !flag)
      {
        schemaMap.ResetRows(table);
        // The loop has already read the single row from the reader, so its raw values are handed
        // over as rowData to be updated first.
        return ExecuteUpdateUsingLiteral(resultSet, javaVector2);
      }
      return CreateBatchUpdateResultSet(SqlParser.Parse(CreateBatchUpdateQuery(sqlCollection, columnInfoArray)), null);
    }
    finally
    {
      schemaMap.ResetRows(table);
      schemaMap.Clear();
    }
  }

  /// <summary>
  /// Column-to-column version of the bulk path. Key metadata comes from the table's own columns,
  /// and each fetched value fills the next empty slot of the template. Unlike the literal path, a
  /// single row always takes the per-row update, whatever the BULK option says.
  /// </summary>
  private IResultSet ExecuteUpdateBulkUsingColumnToColumn(IResultSet resultSet)
  {
    SchemaMap schemaMap = ctx.GetSchemaMap();
    try
    {
      ColumnInfo[] columnInfoArray = ctx.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
      ColumnInfo[] columnList = GetUpdateColumnList(columnInfoArray);
      SqlCollection<SqlColumn> sqlCollection;
      if (ctx.AsBoolean(DbOptions.AllowUpdateKeys, false))
      {
        sqlCollection = GetKnownStatement().GetStatement().GetColumns();
      }
      else
      {
        sqlCollection = GetNewUpdateColumns(GetKnownStatement().GetStatement().GetColumns(), columnList);
      }
      ColumnInfo[] columnInfoArray2 = MergeTableMetadata(sqlCollection, columnInfoArray);
      schemaMap.Add(table, columnInfoArray2);
      IColumnValueFormatter columnValueFormatter = ctx.GetColumnValueFormatter();
      ColumnIndexMap mappedColumns = new ColumnIndexMap();
      JavaVector javaVector = new JavaVector();
      // Pre-sizes the template, one slot per SET column plus one per key, so
      // MergeTableAndColumnMetadataInPlace can set slots by index.
      javaVector.SetSize(sqlCollection.Size() + columnList.Length);
      MergeTableAndColumnMetadataInPlace(sqlCollection, columnList, mappedColumns, javaVector);
      List<object> javaVector2 = new List<object>();
      int num = 0;
      while (resultSet.Next())
      {
        javaVector2.Clear();
        IRow dataValueList = RowFactory.NewRow();
        dataValueList.SetDataHasBeenSet(true);
        JavaVector javaVector3 = (JavaVector)javaVector.Clone();
        int num2 = 0;
        int num3 = 0;
        while (num3 < resultSet.GetColumnCount())
        {
          object value = resultSet.GetValue(num3);
          javaVector2.Add(value);
          string val = columnValueFormatter.Encode(value);
          // Skips slots already holding a literal SET value. Example from the template [null,
          // enc(5), null]: the b value fills slot 0, then the scan passes slot 1 and id fills slot
          // 2.
          for (object @object = javaVector3.ElementAt(num2); @object != null; @object = javaVector3.ElementAt(++num2))
          {
          }
          // Here the encoded value is also passed through LiteralFormatter, whereas the literal
          // bulk path stores the encoded value as is.
          javaVector3.Set(num2, LiteralFormatter.Format(val, GetLiteralMode()));
          num3++;
          num2++;
        }
        dataValueList.SetColumnNameToIndexMap(mappedColumns);
        dataValueList.SetData(javaVector3);
        schemaMap.AddRow(table, dataValueList);
        num++;
      }
      if (num == 0)
      {
        return new ResultSetFactory(ctx, null).CreateResultSet(0).Build();
      }
      if (num == 1)
      {
        schemaMap.ResetRows(table);
        return ExecuteUpdateUsingColumnToColumn(resultSet, javaVector2);
      }
      return CreateBatchUpdateResultSet(SqlParser.Parse(CreateBatchUpdateQuery(sqlCollection, columnList)), null);
    }
    finally
    {
      schemaMap.ResetRows(table);
      schemaMap.Clear();
    }
  }

  /// <summary>
  /// Returns only the key columns, in metadata order; a table without keys gives an empty array.
  /// </summary>
  private ColumnInfo[] GetUpdateColumnList(ColumnInfo[] columnInfoArray)
  {
    ColumnInfoList metadata = new ColumnInfoList();
    for (int i = 0; i < columnInfoArray.Length; i++)
    {
      ColumnInfo columnInfo = columnInfoArray[i];
      if (columnInfo.GetIsKey())
      {
        metadata.Add(columnInfo);
      }
    }
    return metadata.ToArray();
  }

  private IResultSet ExecuteUpdateUsingLiteral(IResultSet resultSet, List<object> rowData)
  {
    ColumnInfo[] metadata = resultSet.GetMetadata();
    SqlCollection<SqlColumn> sqlCollection;
    if (ctx.AsBoolean(DbOptions.AllowUpdateKeys, false))
    {
      sqlCollection = context.GetStatement().GetColumns();
    }
    else
    {
      sqlCollection = GetNewUpdateColumns(GetKnownStatement().GetStatement().GetColumns(), metadata);
    }
    string text = CreateBasicUpdateTableFromValues(sqlCollection);
    int num = 0;
    QueryParameterCollection queryParameterCollection = query;
    List<object[]> list = new List<object[]>();
    if (rowData != null && rowData.Count > 0)
    {
      list.Add(rowData.ToArray());
    }
    while (resultSet.Next())
    {
      object[] array = new object[metadata.Length];
      for (int i = 0; i < metadata.Length; i++)
      {
        array[i] = resultSet.GetValue(i);
      }
      list.Add(array);
    }
    for (int j = 0; j < list.Count; j++)
    {
      StringBuilder sql = new StringBuilder(text).Append(" WHERE ");
      QueryParameterCollection queryParameterCollection2 = new QueryParameterCollection();
      // Numbering starts after the caller's parameters for every row, since each statement runs on
      // its own copy of the collection.
      int num2 = queryParameterCollection.Size() + 1;
      // The caller's parameters are copied into each row's collection because the SET part may
      // still refer to them.
      foreach (QueryParameter p in queryParameterCollection)
      {
        queryParameterCollection2.Add(p);
      }
      object[] array2 = list[j];
      for (int k = 0; k < resultSet.GetColumnCount(); k++)
      {
        object value = array2[k];
        if (k > 0)
        {
          sql.Append(" AND ");
        }
        if (!string.IsNullOrEmpty(metadata[k].GetTableAlias()))
        {
          sql.Append("[").Append(TheStringMethods.Replace(metadata[k].GetTableAlias(), "[", "]"))
                        .Append("].");
        }
        else if (!string.IsNullOrEmpty(metadata[k].GetTableName()))
        {
          sql.Append("[").Append(TheStringMethods.Replace(metadata[k].GetTableName(), "[", "]")).Append("].");
        }
        sql.Append("[").Append(TheStringMethods.Replace(metadata[k].GetColumnAlias(), "[", "]")).Append("]");
        if (value == null)
        {
          sql.Append(" IS NULL");
        }
        else
        {
          int num3 = num2++;
          string name = num3.ToString();
          QueryParameter queryParameter = new QueryParameter(name, metadata[k].GetDataType(), value);
          queryParameterCollection2.Add(queryParameter);
          sql.Append("=").Append("@" + name);
        }
      }
      string sqlString = sql.ToString();
      IResultSet resultSet2 = null;
      try
      {
        resultSet2 = ExecuteQuery(SqlParser.Parse(sqlString), queryParameterCollection2);
        num += resultSet2.GetRowsAffected();
      }
      finally
      {
        resultSet2?.Close();
      }
    }
    return new ResultSetFactory(ctx, null).CreateResultSet(num).Build();
  }

  private IResultSet ExecuteUpdateUsingColumnToColumn(IResultSet resultSet, List<object> rowData)
  {
    ColumnInfo[] columnInfo = ctx.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
    ColumnInfo[] columnList = GetUpdateColumnList(columnInfo);
    SqlCollection<SqlColumn> sqlCollection;
    if (ctx.AsBoolean(DbOptions.AllowUpdateKeys, false))
    {
      sqlCollection = context.GetStatement().GetColumns();
    }
    else
    {
      sqlCollection = GetNewUpdateColumns(GetKnownStatement().GetStatement().GetColumns(), columnList);
    }
    ColumnInfoList metadata = new ColumnInfoList(columnInfo);
    ColumnInfoList metadata2 = new ColumnInfoList();
    QueryParameterCollection queryParameterCollection = query;
    int num = queryParameterCollection.Size() + 1;
    SqlCollection<SqlColumn> sqlCollection2 = new SqlCollection<SqlColumn>();
    int i;
    for (i = 0; i < sqlCollection.Size(); i++)
    {
      SqlColumn sqlColumn = sqlCollection.Get(i);
      if (sqlColumn.GetValueExpr() is SqlGeneralColumn || sqlColumn.GetValueExpr() is SqlFormulaColumn)
      {
        SqlValueExpression @operator = new SqlValueExpression("@" + num, (SqlValue)null);
        num++;
        SqlGeneralColumn newValue = new SqlGeneralColumn(sqlColumn.GetTable(), sqlColumn.GetColumnName(),
                    sqlColumn.GetAlias(), @operator, sqlColumn.HasAlias());
        sqlCollection2.Add(newValue);
        // The placeholder takes the data type of the target column, so a target missing from the
        // table's metadata stops the update.
        int num2 = metadata.IndexOf(sqlColumn.GetColumnName(), sqlColumn.GetColumnName());
        if (num2 == -1)
        {
          throw Errors.Create("The column [{0}] does not exist.", sqlColumn.GetColumnName(), Array.Empty<object>());
        }
        metadata2.Add(metadata.Get(num2));
      }
      else
      {
        sqlCollection2.Add(sqlColumn);
      }
    }
    SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
    SqlUpdateStatement sqlUpdateStatement = new SqlUpdateStatement((Dialect)null);
    sqlUpdateStatement.SetTable(table);
    sqlUpdateStatement.SetColumns(sqlCollection2);
    string text = sqlBuilder.Build(sqlUpdateStatement);
    // Key metadata is appended after the SET targets, so metadata2 indexes line up with the
    // columns of the fetched row.
    for (i = 0; i < columnList.Length; i++)
    {
      metadata2.Add(columnList[i]);
    }
    int num3 = 0;
    List<object[]> javaList = new List<object[]>();
    if (rowData != null && rowData.Count > 0)
    {
      javaList.Add(rowData.ToArray());
    }
    while (resultSet.Next())
    {
      object[] array = new object[resultSet.GetMetadata().Length];
      for (i = 0; i < resultSet.GetMetadata().Length; i++)
      {
        array[i] = resultSet.GetValue(i);
      }
      javaList.Add(array);
    }
    for (int j = 0; j < javaList.Count; j++)
    {
      StringBuilder sql = new StringBuilder(text).Append(" WHERE ");
      QueryParameterCollection queryParameterCollection2 = new QueryParameterCollection();
      int num4 = queryParameterCollection.Size() + 1;
      // Number of SET placeholders: num started at the caller's count plus one and was incremented
      // once per placeholder.
      int num5 = num - queryParameterCollection.Size() - 1;
      foreach (QueryParameter p in queryParameterCollection)
      {
        queryParameterCollection2.Add(p);
      }
      object[] array2 = javaList[j];
      i = 0;
      int num6;
      for (; i < num5; i++)
      {
        object value = array2[i];
        num6 = num4++;
        QueryParameter queryParameter = new QueryParameter(num6.ToString(), metadata2.Get(i).GetDataType(), value);
        queryParameterCollection2.Add(queryParameter);
      }
      for (; i < resultSet.GetColumnCount(); i++)
      {
        object value2 = array2[i];
        // The first WHERE term has i equal to num5, so AND is added only before the later terms.
        if (i > num5)
        {
          sql.Append(" AND ");
        }
        // Qualifies with the table name only; this path does not use the table alias.
        if (!string.IsNullOrEmpty(metadata2.Get(i).GetTableName()))
        {
          sql.Append("[").Append(TheStringMethods.Replace(metadata2.Get(i).GetTableName(), "[", "]")).Append("].");
        }
        sql.Append("[").Append(TheStringMethods.Replace(metadata2.Get(i).GetColumnName(), "[", "]")).Append("]");
        if (value2 == null)
        {
          sql.Append(" IS NULL");
        }
        else
        {
          num6 = num4++;
          string name = num6.ToString();
          QueryParameter parameter = new QueryParameter(name, metadata2.Get(i).GetDataType(), value2);
          queryParameterCollection2.Add(parameter);
          sql.Append("=").Append("@" + name);
        }
      }
      string sqlString = sql.ToString();
      IResultSet resultSet2 = null;
      try
      {
        resultSet2 = ExecuteQuery(SqlParser.Parse(sqlString), queryParameterCollection2);
        num3 += resultSet2.GetRowsAffected();
      }
      finally
      {
        resultSet2?.Close();
      }
    }
    return new ResultSetFactory(ctx, null).CreateResultSet(num3).Build();
  }
}

}
