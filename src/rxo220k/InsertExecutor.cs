/*
 * Executes a parsed INSERT statement through one of four strategies chosen by insertMode. Dj
 * validates the statement and sets insertMode through DetermineInsertMode, and DW then dispatches
 * on it. ExecuteInsert runs the statement as a single prepared query. ExecuteBulkInsert stages
 * converted row values and runs an INSERT ... SELECT from the temp table named by
 * SqlUtilities.BuildTempTable. The batch-manager and multiple-insert paths bind one parameter set
 * per VALUES row, and all three multi-row paths return a summed row count through aKt. Column
 * metadata is fetched once into columnMetadata, and when UpdateLastResultInfo is set, outcome rows
 * are written to the Wfz.H table of etf.IT().
 */
using EvdeFen.Sql;
using System;
using System.Data;
using System.Text;

namespace rxo220k {
internal class InsertExecutor : WEf {

  /// <summary>
  /// 0 runs the statement as-is, 1 stages rows for a bulk copy, and 3 uses the batch manager. Every
  /// other value, including 2, falls through to ExecuteMultipleInsert in DW.
  /// </summary>
  protected internal int insertMode;
  /// <summary>
  /// The option key whose text value DetermineInsertMode maps to a mode. The constructor sets it to
  /// InsertOptimizationBehavior, and replacing it changes how a default mode of 0 is handled.
  /// </summary>
  protected internal DbOptions optimizationOption;
  /// <summary>
  /// Filled on the first DX call and never reset, so every later call returns these same entries.
  /// </summary>
  protected internal ColumnInfo[] columnMetadata;
  /// <summary>
  /// When true, each row's parameter collection is cleared right after it is handed to the batch
  /// manager.
  /// </summary>
  protected internal bool preBuildBatchParameters;
  /// <summary>
  /// Zero means not yet computed. GetNullValueSetting fills it on first use.
  /// </summary>
  protected internal int nullValueSetting;
  protected internal bool supportInsertWithoutCreateTable;

  public InsertExecutor() {
    insertMode = (int) 0;
    optimizationOption = DbOptions.InsertOptimizationBehavior;
  }

  public override void Dh() {
    base.Dh();
    // supportInsertWithoutCreateTable enables the fallback in the three multi-row paths. There,
    // column types are built from the values when the metadata lookup throws.
    supportInsertWithoutCreateTable = etf.Oh(DbOptions.SupportInsertWithoutCreateTable, (bool) false);
    if (WnC.Ex(etf.OW(DbOptions.OptimizationEtc, (string) null), "PreBuildBatchParameters")) {
      this.preBuildBatchParameters = (bool) true;
    }
  }

  public override void DG() {
    // For INSERT ... SELECT with etl set, the source table is passed to tables.g when tables.e
    // reports it. ExecuteInsert repeats the same step in its finally block.
    if (this.IsInsertSelect() && etl) {
      Wfz tables = etf.IT();
      SqlTable sourceTable = this.GetSelectSourceTable();
      if (sourceTable != null && tables.e(sourceTable)) {
        tables.g(sourceTable);
      }
    }
    base.DG();
  }

  protected internal override IResultSet DW() {
    // Mode 2 and any value not listed here reach ExecuteMultipleInsert.
    if (insertMode == 0) {
      return this.ExecuteInsert();
    }
    if (insertMode == 1) {
      return this.ExecuteBulkInsert();
    }
    if (insertMode == 3) {
      return this.ExecuteBatchManagerInsert();
    }
    return this.ExecuteMultipleInsert();
  }

  protected internal IResultSet ExecuteInsert() {
    IDataAccess dataAccess = this.Z();
    IResultSet result;
    try {
      // The prepared statement in etg is reused only when both etg and eth are set. Otherwise the
      // target table is refreshed through HT, and the newly prepared statement is stored in etg
      // for later calls.
      if (etg != null && eth != null) {
        result = dataAccess.ExecuteQuery(etg, this.v, this.k);
      } else {
        base.W = this.HT();
        SQLQuery query = new SQLQuery(eti, this.h, (string) null, base.i());
        etg = this.ID(dataAccess, query);
        result = dataAccess.ExecuteQuery(etg, this.v, this.k);
      }
    } catch (Exception ex) {
      // On failure, a single outcome row is written before rethrowing: "false", null, the
      // exception text from WnC.vp, null and "0". It is then padded with nulls to the table's
      // column count; for example, eight columns gives five values plus three nulls. The bare
      // throw keeps the original stack trace.
      if (etf.OC("UpdateLastResultInfo", (bool) false) && !this.IsInsertSelect()) {
        Wfz tables = etf.IT();
        this.ResetLastResultInfo();
        int columnCount = tables.g().XD();
        Jlf row = new Jlf();
        row.Add((object) "false");
        row.Add((object) null);
        row.Add((object) WnC.vp(ex));
        row.Add((object) null);
        row.Add((object) "0");
        while (row.N() < columnCount) {
          row.Add((object) null);
        }
        tables.N(Wfz.H, row);
      }
      throw;
    } finally {
      // This cleanup runs on both success and failure, so the source-table step is never skipped
      // by an exception.
      if (etl && this.IsInsertSelect()) {
        Wfz tables = etf.IT();
        SqlTable sourceTable = this.GetSelectSourceTable();
        if (sourceTable != null && tables.e(sourceTable)) {
          tables.g(sourceTable);
        }
      }
    }
    // If the post-execute step throws, the open result is closed first. Any error from Close is
    // ignored so the original exception is the one that surfaces.
    try {
      this.AfterExecute();
      return result;
    } catch (Exception ) {
      if (result != null) {
        try {
          result.Close();
        } catch (Exception ) {
        }
      }
      throw;
    }
  }

  protected internal override void Dk() {
    // Only INSERT ... SELECT clears the outcome table here; other inserts clear it in vb or in the
    // failure path of ExecuteInsert.
    if (this.IsInsertSelect()) {
      this.ResetLastResultInfo();
    }
    base.Dk();
  }

  /// <summary>
  /// All preparation is skipped when etf.kS() is true. Normalization through DF runs before the
  /// view and column checks, so they see the rewritten statement and target. The mode is decided
  /// last, from the final statement.
  /// </summary>
  protected internal override void Dj() {
    if (!etf.kS()) {
      this.HD();
      if (this.DF()) {
        base.W = this.HT();
      }
      if (etm) {
        this.CheckNotView();
      }
      if (etf.Oh(DbOptions.ValidateInsertColumns, (bool) false)) {
        ValidateInsertColumns(eti.GetInsert(), this.DX(this.Hv()));
      }
      if (etf.Oh(DbOptions.ValidateColumnType, (bool) false)) {
        InsertExecutor.ValidateColumnTypes(eti.GetInsert(), this.DX(this.Hv()));
      }
      insertMode = this.DetermineInsertMode();
    }
  }

  protected internal override void DI() {
    base.DI();
    // Rejects the insert when the "readonly" setting is on, or when M is set and etf.Gw(WPR.G) is
    // false. INSERT ... SELECT is also rejected unless SupportsBulkInsert is true.
    if (etf.OC("readonly", (bool) false) && !etf.kS()) {
      throw WPy.d("ExecuteException", "The read-only data source supports only SELECT queries.", new object[]{});
    }
    if (M && !etf.Gw(WPR.G) && eti.GetInsert() != null) {
      throw WPy.d("InsertStatement", "The provider does not allow the \"{0}\" operation.", new object[]{"INSERT"});
    }
    if (!etf.kS() && this.IsInsertSelect() && !this.SupportsBulkInsert()) {
      throw WPy.d("", WPy.u("Batch operations are not supported.", new object[]{}), new object[]{});
    }
  }

  protected internal override IResultSet vb(IResultSet b) {
    b = base.vb(b);
    aRf results = etf.IA();
    results.H(base.W, eti, b);
    int rowsAffected;
    // One success row is written per row from results.p(). The first five values are fixed:
    // "true", three nulls, and the text of results.c(). The outcome columns from index five on are
    // filled by looking up each column's name in the source row.
    if (etf.OC("UpdateLastResultInfo", (bool) false) && !this.IsInsertSelect()) {
      this.ResetLastResultInfo();
      Wfz tables = etf.IT();
      JIa<IDt> rows = results.p();
      for (int rowIndex = 0; rowIndex < rows.XD(); rowIndex++) {
        IDt sourceRow = rows.XG(rowIndex);
        Jlf row = new Jlf();
        row.Add((object) "true");
        row.Add((object) null);
        row.Add((object) null);
        row.Add((object) null);
        row.Add((object) new StringBuilder().Append(results.c()).ToString());
        JIa<ColumnInfo> resultColumns = tables.g();
        for (int columnIndex = 5; columnIndex < resultColumns.XD(); columnIndex++) {
          row.Add((object) sourceRow.nk(resultColumns.XG(columnIndex).GetColumnName()));
        }
        tables.N(Wfz.H, row);
      }
    }
    // The finally block closes b even if reading the affected-row count throws. The count is then
    // returned in a new result.
    try {
      rowsAffected = b.GetRowsAffected();
    } finally {
      b.Close();
    }
    return new aKt(etf, null).r(rowsAffected).d();
  }

  public override bool DF() {
    // The modifier may rewrite eti. When Modify reports a change, l(eti) is called with the
    // rewritten statement.
    if (!etf.kS()) {
      WfS modifier = new WfS(etf);
      if (etf.OC("AllowNormalizeBitAsBool", (bool) false)) {
        modifier.d(this.DX(this.Hv()));
      }
      if (modifier.Modify(eti)) {
        this.l(eti);
      }
    }
    // Normalization settings come from E.CU when DR() is true, and from the defaults otherwise.
    NormalizationOption options = NormalizationOption.BuildNormalizationOption(this.DR() ? (string[]) this.E.CU(DbOptions.NormalizationOptions) : NormalizationOption.DEFAULT_NORMALIZATIONS);
    this.J(eti, options);
    // The non-short-circuit | ensures base.DF() always runs. The method returns true if name
    // resolution is enabled or the base reports true.
    return options.NormalizeResolveObjectNames() | base.DF();
  }

  /// <summary>
  /// True only when eti, its insert part and that insert's SELECT are all non-null.
  /// </summary>
  protected internal virtual bool IsInsertSelect() {
    return eti != null && eti.GetInsert() != null && eti.GetInsert().GetSelect() != null;
  }

  protected internal virtual SqlTable GetSelectSourceTable() {
    if (eti != null && eti.GetInsert() != null && eti.GetInsert().GetSelect() != null) {
      return eti.GetInsert().GetSelect().GetTable();
    }
    return null;
  }

  /// <summary>
  /// True when BatchOperationMode matches "General", or when etf.GH for the statement matches
  /// "BULK_INSERT".
  /// </summary>
  protected internal virtual bool SupportsBulkInsert() {
    return WnC.Ep("General", etf.GK(DbOptions.BatchOperationMode)) || WnC.Ex(etf.GH(eti.GetStatement()), "BULK_INSERT");
  }

  /// <summary>
  /// The same column list from BuildColumns fills both the target list and the SELECT list. As a
  /// result, staged columns line up by position with the target columns.
  /// </summary>
  protected internal virtual string BuildInsertFromTempTable(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfos) {
    SqlBuilder builder = SqlBuilder.CreateBuilder();
    string columnList = builder.BuildColumns(columns);
    JWR sql = new JWR();
    sql.zj("INSERT INTO ").zj(builder.BuildTable(base.W)).zj(" (").zj(columnList).zj(") ").zj("SELECT ").zj(columnList).zj(new StringBuilder().Append(" FROM ").Append(builder.BuildTable(SqlUtilities.BuildTempTable(base.W))).ToString());
    return sql.ToString();
  }

  /// <summary>
  /// INSERT ... SELECT always gets mode 0. If the default is 0 and optimizationOption was changed,
  /// the option is not consulted. Otherwise a non-empty option value overrides the default: NONE
  /// gives 0, BULK gives 1, MULTIPLE gives 2 and BATCH_MANAGER gives 3. An unrecognised value keeps
  /// the default. Example: three VALUES rows with BatchOperationMode "General" default to 3, and an
  /// option of "BULK" turns that into 1.
  /// </summary>
  protected internal int DetermineInsertMode() {
    if (this.IsInsertSelect()) {
      return 0;
    }
    int mode = this.GetDefaultInsertMode(this.Hv(), eti.GetStatement());
    if (mode == 0 && this.optimizationOption != DbOptions.InsertOptimizationBehavior) {
      return 0;
    }
    string behavior = etf.GK(optimizationOption);
    if (!WnC.mU(behavior)) {
      if (WnC.Ep(behavior, "NONE")) {
        mode = 0;
      } else if (WnC.Ep(behavior, "BULK")) {
        mode = 1;
      } else if (WnC.Ep(behavior, "MULTIPLE")) {
        mode = 2;
      } else if (WnC.Ep(behavior, "BATCH_MANAGER")) {
        mode = 3;
      }
    }
    return mode;
  }

  /// <summary>
  /// Zero or one VALUES row gives 0. More rows give 3 under "General", otherwise 1 when bulk is
  /// supported, otherwise 2. Because "General" is checked first, 1 here comes only from the
  /// BULK_INSERT check in SupportsBulkInsert. Non-insert statements give 0.
  /// </summary>
  protected internal virtual int GetDefaultInsertMode(IDataMetadata metadata, SqlStatement statement) {
    if (statement is SqlInsertStatement) {
      if (((SqlInsertStatement) statement).GetValues().Size() <= 1) {
        return 0;
      }
      if (WnC.Ep("General", etf.GK(DbOptions.BatchOperationMode))) {
        return 3;
      }
      if (this.SupportsBulkInsert()) {
        return 1;
      }
      return 2;
    }
    return 0;
  }

  protected internal void CheckNotView() {
    // Skips the check when etf.GM(AllowUpdateView) is true. Otherwise it throws if the view lookup
    // for the target returns any entry.
    if (etf.GM(DbOptions.AllowUpdateView)) {
      return;
    }
    if (base.W != null) {
      TableInfo[] views = this.GetViewMetadata(this.Hv());
      if (views != null && views.Length != 0) {
        throw WPy.d("Statement", "Views cannot be inserted, updated or deleted.", new object[]{});
      }
    }
  }

  protected internal virtual int GetNullValueSetting() {
    // If aRt.M returns 0, the result is recomputed on every call, because 0 means unset.
    if (this.nullValueSetting == 0) {
      this.nullValueSetting = aRt.M(etf, (int) 1);
    }
    return this.nullValueSetting;
  }

  protected internal override ColumnInfo[] DX(IDataMetadata b) {
    // The argument b is used only on the first call, so the cache keeps the metadata of whichever
    // target base.W named then.
    if (this.columnMetadata == null) {
      this.columnMetadata = b.GetColumnMetadata(base.W.GetCatalog(), base.W.GetSchema(), base.W.GetName());
    }
    return this.columnMetadata;
  }

  /// <summary>
  /// The statement is rebuilt to text and reparsed, so DO works on a fresh parser. Parameters are
  /// bound only when non-empty. The new prepared statement replaces the one in etg that
  /// ExecuteInsert may reuse.
  /// </summary>
  protected internal IResultSet ExecuteParsedQuery(SqlParser parser, QueryParameterCollection parameters) {
    SqlStatement statement = parser.GetStatement();
    parser = SqlParser.Parse(SqlBuilder.CreateBuilder().Build(statement));
    this.DO(parser);
    if (parameters != null && parameters.Size() > 0) {
      this.K(parser, parameters, this.E.jP());
    }
    IDataAccess dataAccess = this.Z();
    SQLQuery query = new SQLQuery(parser, this.f(), (string) null, (string) null);
    etg = this.ID(dataAccess, query);
    return dataAccess.ExecuteQuery(etg, parameters, this.u());
  }

  protected internal void ResetLastResultInfo() {
    Wfz tables = etf.IT();
    // Calls w when the Wfz.H table exists, and V otherwise.
    if (tables.e(Wfz.H)) {
      tables.w(Wfz.H);
    } else {
      tables.V();
    }
  }

  /// <summary>
  /// Counts rows of the outcome table whose Success value is true. Each one adds its AffectedRows
  /// value when positive, and 1 otherwise. Example: rows (true,3), (false,5) and (true,0) give 3 +
  /// 0 + 1 = 4.
  /// </summary>
  protected internal IResultSet ExecuteAndCountSuccesses(SqlParser parser, QueryParameterCollection parameters) {
    this.ResetLastResultInfo();
    this.ExecuteParsedQuery(parser, parameters);
    Wft reader = etf.IT().i(Wfz.H);
    int total = 0;
    int successIndex = reader.vD("Success");
    int affectedRowsIndex = reader.vD("AffectedRows");
    while (reader.DP()) {
      int affected = WnC.EC(reader.vT(affectedRowsIndex), 1);
      if (WnC.Ef(reader.vT(successIndex), (bool) false)) {
        total = total + (affected > 0 ? affected : 1);
      }
    }
    return new aKt(etf, null).r(total).d();
  }

  protected internal TableInfo[] GetViewMetadata(IDataMetadata metadata) {
    if (base.W == null) {
      return null;
    }
    string catalog;
    // Catalog and schema come from the target table when non-empty, and otherwise from E. An empty
    // string from E is turned into null before the lookup.
    if (!WnC.mU(base.W.GetCatalog())) {
      catalog = base.W.GetCatalog();
    } else {
      catalog = this.E.GetCatalogName();
      if (catalog != null && catalog.Length == 0) {
        catalog = null;
      }
    }
    string schema;
    if (!WnC.mU(base.W.GetSchema())) {
      schema = base.W.GetSchema();
    } else {
      schema = this.E.GetSchemaName();
      if (schema != null && schema.Length == 0) {
        schema = null;
      }
    }
    return metadata.GetViewMetadata(catalog, schema, base.W.GetName());
  }

  private IResultSet ExecuteBatchManagerInsert() {
    IBatchOperationMgr batchManager = etf.Gf(eti.GetStatement());
    SqlInsertStatement insert = eti.GetInsert();
    SqlCollection<SqlColumn> columns = insert.GetColumns();
    ColumnInfo[] metadata = null;
    // If the metadata lookup throws and the fallback is enabled, types are built from the values.
    // If that fallback also fails, the first exception is rethrown.
    try {
      metadata = this.DX(this.Hv());
    } catch (Exception ex) {
      if (this.supportInsertWithoutCreateTable) {
        try {
          metadata = this.BuildColumnsFromValues(insert.GetColumns());
        }
        catch (Exception) {
          throw ex;
        }
      }
      else
        throw;
    }
    // matched is indexed by value position below. It lines up with the columns only when each
    // statement column matches exactly one metadata entry.
    ColumnInfo[] matched = this.MatchColumns(columns, metadata);
    SqlCollection<SqlExpression[]> values = insert.GetValues();
    JWR sql = new JWR();
    SqlBuilder builder = SqlBuilder.CreateBuilder();
    // Builds one parameterised statement with a placeholder per column, named "@" plus the column
    // name, and parses it once. Every row then reuses that statement.
    sql.zj("INSERT INTO ").zj(base.W.GetFullName()).zj(" (").zj(builder.BuildColumns(columns)).zj(") VALUES (");
    for (int columnIndex = 0; columnIndex < columns.Size(); columnIndex++) {
      if (columnIndex != 0) {
        sql.zj(", ");
      }
      sql.zj(new StringBuilder().Append("@").Append(columns.Get(columnIndex).GetColumnName()).ToString());
    }
    sql.zj(")");
    SqlParser parser = SqlParser.Parse(sql.ToString());
    int total = (int) 0;
    int rowCount = values.Size();
    for (int rowIndex = (int) 0; rowIndex < rowCount; rowIndex++) {
      QueryParameterCollection parameters = new QueryParameterCollection(rowCount);
      SqlExpression[] rowValues = values.Get(rowIndex);
      for (int valueIndex = (int) 0; valueIndex < rowValues.Length; valueIndex++) {
        object value = rowValues[valueIndex].Evaluate().GetOriginalValue();
        // Each value becomes a parameter named after its column, typed from the matched metadata
        // at the same position, and carrying the value's original form.
        parameters.Add(new QueryParameter(columns.Get(valueIndex).GetColumnName(), matched[valueIndex].GetDataType(), value));
      }
      batchManager.AddBatch((IDataStatement) null, parser, parameters);
      // Each row's expressions are removed once queued, and the whole collection is cleared after
      // the loop. After this method the statement no longer holds its VALUES.
      values.Set(rowIndex, null);
      if (this.preBuildBatchParameters) {
        parameters.Clear();
      }
    }
    values.Clear();
    try {
      // Counts are summed in order until an entry reports an error, which is thrown immediately.
      // ClearBatch runs whether the batch succeeds or fails.
      int[] counts = batchManager.ExecuteBatch();
      if (counts != null) {
        for (int index = (int) 0; index < counts.Length; index++) {
          Exception error = batchManager.GetBatchError(index);
          if (error == null) {
            total = total + counts[index];
          } else {
            throw error;
          }
        }
      }
    } finally {
      batchManager.ClearBatch();
    }
    return new aKt(etf, null).r(total).d();
  }

  private IResultSet ExecuteBulkInsert() {
    SqlInsertStatement insert = eti.GetInsert();
    SqlTable table = base.W;
    SqlCollection<SqlColumn> columns = insert.GetColumns();
    Wfz tables = etf.IT();
    WPS converter = etf.Ib();
    ColumnInfo[] metadata = null;
    try {
      metadata = this.DX(this.Hv());
    } catch (Exception ex) {
      if (this.supportInsertWithoutCreateTable) {
        try {
          metadata = this.BuildColumnsFromValues(insert.GetColumns());
        }
        catch (Exception) {
          throw ex;
        }
      }
      else
        throw;
    }
    try {
      // The table is registered with its matched columns. Lowercased column names are then mapped
      // to their positions, so each staged record can find its values by name.
      tables.S(table, this.MatchColumns(insert.GetColumns(), metadata));
      Jlz columnIndexes = new Jlz();
      int index = (int) 0;
      foreach (SqlColumn column in columns) {
        columnIndexes.M(column.GetColumnName().ToLower(), index++);
      }
      SqlCollection<SqlExpression[]> values = insert.GetValues();
      for (int rowIndex = (int) 0; rowIndex < values.Size(); rowIndex++) {
        SqlExpression[] rowValues = values.Get(rowIndex);
        Jlf row = new Jlf();
        for (int valueIndex = (int) 0; valueIndex < rowValues.Length; valueIndex++) {
          // Only literal values are accepted, and any other expression throws naming its column.
          // NULL literals are replaced by aRt.x with the null setting, and other values pass
          // through converter.Jy.
          if (rowValues[valueIndex] is SqlValueExpression) {
            SqlValue value = rowValues[valueIndex].Evaluate();
            if (SqlValueType.NULL == value.GetValueType()) {
              row.Add((object) aRt.x(null, this.GetNullValueSetting()));
            } else {
              row.Add((object) converter.Jy(value.GetOriginalValue()));
            }
          } else {
            throw WPy.d("Core", "Invalid value for the insert column '{0}'", new object[]{columns.Get(valueIndex).GetColumnName()});
          }
        }
        IDt record = aCz.i();
        record.nD((bool) true);
        record.nE(columnIndexes);
        record.nT(row);
        tables.J(table, record);
      }
      // The staged rows are copied by an INSERT ... SELECT, and the count comes from the outcome
      // rows, not from GetRowsAffected.
      return this.ExecuteAndCountSuccesses(SqlParser.Parse(this.BuildInsertFromTempTable(columns, null)), null);
    } finally {
      // Runs even on failure: tables.g receives the table, then tables.u is called.
      tables.g(table);
      tables.u();
    }
  }

  /// <summary>
  /// One round trip is made per row, each result is closed in the finally block, and the affected
  /// rows are summed. A failing row stops the loop; rows already inserted are not undone here.
  /// </summary>
  private IResultSet ExecuteMultipleInsert() {
    SqlInsertStatement insert = eti.GetInsert();
    SqlCollection<SqlColumn> columns = insert.GetColumns();
    ColumnInfo[] matched = null;
    try {
      matched = this.MatchColumns(columns, this.DX(this.Hv()));
    } catch (Exception ex) {
      if (this.supportInsertWithoutCreateTable) {
        try {
          matched = this.BuildColumnsFromValues(columns);
        }
        catch (Exception) {
          throw ex;
        }
      }
      else
        throw;
    }
    SqlCollection<SqlExpression[]> values = insert.GetValues();
    JWR sql = new JWR();
    SqlBuilder builder = SqlBuilder.CreateBuilder();
    sql.zj("INSERT INTO ").zj(base.W.GetFullName()).zj(" (").zj(builder.BuildColumns(columns)).zj(") VALUES (");
    for (int columnIndex = 0; columnIndex < columns.Size(); columnIndex++) {
      if (columnIndex != 0) {
        sql.zj(", ");
      }
      sql.zj(new StringBuilder().Append("@").Append(columns.Get(columnIndex).GetColumnName()).ToString());
    }
    sql.zj(")");
    int total = (int) 0;
    for (int rowIndex = (int) 0; rowIndex < values.Size(); rowIndex++) {
      SqlExpression[] rowValues = values.Get(rowIndex);
      QueryParameterCollection parameters = new QueryParameterCollection();
      for (int valueIndex = (int) 0; valueIndex < rowValues.Length; valueIndex++) {
        object value = rowValues[valueIndex].Evaluate().GetOriginalValue();
        parameters.Add(new QueryParameter(columns.Get(valueIndex).GetColumnName(), matched[valueIndex].GetDataType(), value));
      }
      IResultSet result = null;
      try {
        result = this.ExecuteParsedQuery(SqlParser.Parse(sql.ToString()), parameters);
        total = total + result.GetRowsAffected();
      } finally {
        if (result != null) {
          result.Close();
        }
      }
    }
    return new aKt(etf, null).r(total).d();
  }

  private ColumnInfo[] MatchColumns(SqlCollection<SqlColumn> columns, ColumnInfo[] metadata) {
    // Output follows statement column order. A column matching several entries adds each one, and
    // an unmatched column adds none.
    WmB matched = new WmB();
    foreach (SqlColumn column in columns) {
      foreach (ColumnInfo info in metadata) {
        if (WnC.Ep(column.GetColumnName(), info.GetColumnName())) {
          matched.p(info);
        }
      }
    }
    return matched.q();
  }

  private ColumnInfo[] BuildColumnsFromValues(SqlCollection<SqlColumn> columns) {
    WmB result = new WmB();
    WoP typeInfo = etf.g();
    // Each column's type comes from evaluating its value expression. The table name fills the
    // first two arguments, the column name the next two, and typeInfo.S of the type comes last.
    for (int index = (int) 0; index < columns.Size(); index++) {
      SqlColumn column = columns.Get(index);
      SqlValue value = column.GetValueExpr().Evaluate();
      string tableName = column.GetTableName();
      string columnName = column.GetColumnName();
      result.p(new ColumnInfo(tableName, tableName, columnName, columnName, value.GetDataType(), typeInfo.S(value.GetDataType())));
    }
    return result.q();
  }

  private void AfterExecute() {
  }

  private static void ValidateInsertColumns(SqlInsertStatement insert, ColumnInfo[] metadata) {
    if (insert == null || metadata == null) {
      return;
    }
    // Only the first metadata entry with a matching name decides each column: writable ends the
    // search, read-only throws. Columns with no match pass.
    foreach (SqlColumn column in insert.GetColumns()) {
      foreach (ColumnInfo info in metadata) {
        if (WnC.Ep(column.GetColumnName(), info.GetColumnName())) {
          if (!info.GetIsReadonly()) {
            break;
          }
          throw WPy.d("ReadOnlyException", "Column [{0}] could not be inserted. This column is read-only.", new object[]{column.GetColumnName()});
        }
      }
    }
  }

  protected internal static void ValidateColumnTypes(SqlStatement statement, ColumnInfo[] metadata) {
    if (statement == null || metadata == null) {
      return;
    }
    SqlCollection<SqlColumn> columns = statement.GetColumns();
    // Each column is checked against the first metadata entry with its name, comparing the
    // literal's kind with the numeric type code. UNKNOWN and NULL always pass. Code 13 passes
    // every kind except NUMBER.
    foreach (SqlColumn column in columns) {
      foreach (ColumnInfo info in metadata) {
        if (WnC.Ep(column.GetColumnName(), info.GetColumnName())) {
          SqlExpression expression = column.GetValueExpr();
          SqlValue value = expression.Evaluate();
          SqlValueType valueType = value.GetValueType();
          int dataType = info.GetDataType();
          switch (valueType) {

            case SqlValueType.UNKNOWN:
            case SqlValueType.NULL:
              break;

            case SqlValueType.STRING:
              // Codes 16, 23, 9 and 13 always accept a string. Codes 17, 5 and 6 accept it only
              // when aXa.J(expression) is false.
              if (16 == dataType || 23 == dataType || 9 == dataType || 13 == dataType || (false == aXa.J(expression) && (17 == dataType || 5 == dataType || 6 == dataType))) {
                break;
              }
              throw WPy.d("", "Can not insert or update the illegal value '{0}' to the column '{1}({2})'.", new object[]{value.GetValueAsString(null), info.GetColumnName(), aWI.f(dataType)});

            case SqlValueType.BOOLEAN:
              if (3 == dataType || 13 == dataType) {
                break;
              }
              throw WPy.d("", "Can not insert or update the illegal value '{0}' to the column '{1}({2})'.", new object[]{value.GetValueAsString(null), info.GetColumnName(), aWI.f(dataType)});

            case SqlValueType.NUMBER:
              // A number passes when aWI.S or aWI.t accepts the code, unless the code is 13.
              if ((true == aWI.S(dataType) || true == aWI.t(dataType)) && 13 != dataType) {
                break;
              }
              throw WPy.d("", "Can not insert or update the illegal value '{0}' to the column '{1}({2})'.", new object[]{value.GetValueAsString(null), info.GetColumnName(), aWI.f(dataType)});

            case SqlValueType.DATETIME:
              if (17 == dataType || 5 == dataType || 6 == dataType || 13 == dataType) {
                break;
              }
              throw WPy.d("", "Can not insert or update the illegal value '{0}' to the column '{1}({2})'.", new object[]{value.GetValueAsString(null), info.GetColumnName(), aWI.f(dataType)});

            case SqlValueType.BINARY:
              if (1 == dataType || 1 == dataType || 1 == dataType || 1 == dataType || 13 == dataType) {
                break;
              }
              throw WPy.d("", "Can not insert or update the illegal value '{0}' to the column '{1}({2})'.", new object[]{value.GetValueAsString(null), info.GetColumnName(), aWI.f(dataType)});

            default:
              break;
          }
          // Stops after the first matching entry, so later entries with the same name are not
          // checked.
          break;
        }
      }
    }
  }

}}
