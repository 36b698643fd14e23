using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The session of one connection (also called DataConnection by some callers): its properties,
  /// whether it is open, its log, the data access chain the SQL engine runs statements through,
  /// and the metadata of the workbook it points at (sheets as tables, the header row as columns).
  /// </summary>
  internal class ConnectionContext2 : IDataConnection, IServiceLocator {
    /// <summary>Options of the session the commands read.</summary>
    internal sealed class SessionSettings {
      public bool ConvertDateTimeToUtc;
      public bool L { get { return ConvertDateTimeToUtc; } }
    }

    private static TokenStoreFactoryAdapter tokenStoreFactory;
    protected PropertyDictionary properties = new PropertyDictionary();
    private readonly SessionSettings settings = new SessionSettings();
    private readonly List<IFunction> functions = new List<IFunction>();
    private IDataAccess dataAccess;
    private SchemaDefinitionBase schemaDefinition;
    private object logSink;
    private bool open;
    /// <summary>The columns listed during the statement CoreDataAccess.ExecuteQuery runs, by table; null between statements.</summary>
    internal Dictionary<string, ColumnInfo[]> statementColumns;
    private int isolationLevel;
    private Hashtable lastResult = new Hashtable();
    public int RowsLimit = -1;

    public SessionSettings Settings { get { return settings; } }
    public SessionSettings jcq { get { return settings; } }
    /// <summary>The time zone the readers of this session give date values in.</summary>
    public object wH() { return settings.ConvertDateTimeToUtc ? TimeZoneInfo.Utc : TimeZoneInfo.Local; }
    /// <summary>The date, date-time and time formats of the source (the connection's DateFormat, DateTimeFormat, TimeFormat).</summary>
    public SourceDataTimeFormats dV() { return new SourceDataTimeFormats(GetConnectionProperty("DateFormat"), GetConnectionProperty("DateTimeFormat"), GetConnectionProperty("TimeFormat")); }

    /// <summary>The connection properties the session starts from (names in lower case).</summary>
    public void SetProperties(PropertyDictionary props) {
      properties = props ?? new PropertyDictionary();
      settings.ConvertDateTimeToUtc = GetBoolProperty("ConvertDateTimeToGMT", false);
    }

    // ---- properties
    public string GetConnectionProperty(string name) {
      object v = properties.Get(AttributeMatcher.NormalizeName(name));
      return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
    private ConfigStore configStore;
    /// <summary>The store of values the connection keeps between its operations (made on first use).</summary>
    public ConfigStore HK() {
      lock (properties) {
        if (configStore == null) configStore = new ConfigStore();
        return configStore;
      }
    }
    /// <summary>The value of a connection property.</summary>
    public string b(string name) { return GetConnectionProperty(name); }
    public void SetConnectionProperty(string name, string value) { properties.Set(AttributeMatcher.NormalizeName(name), value); }
    public object GetPropertyObject(string name) { return properties.Get(AttributeMatcher.NormalizeName(name)); }
    public bool GetBoolProperty(string name, bool def) { return AttributeMatcher.ToBoolean(GetConnectionProperty(name), def); }
    public bool GetBoolean(string name, bool def) { return GetBoolProperty(name, def); }
    public int GetIntOption(string name, int def) { return AttributeMatcher.ParseInt(GetConnectionProperty(name), def); }
    public int GetIntegerOption(string name, int def) { return GetIntOption(name, def); }
    public int GetIntSetting(string name, int def) { return GetIntOption(name, def); }
    public bool GetBoolOption(DbOptions option, bool def) {
      object v = GetDbOption(option);
      return v == null ? def : (v is bool ? (bool)v : AttributeMatcher.ToBoolean(Convert.ToString(v, CultureInfo.InvariantCulture), def));
    }
    public bool GetBooleanOption(DbOptions option, bool def) { return GetBoolOption(option, def); }
    public bool SQ(DbOptions option, bool def) { return GetBoolOption(option, def); }
    public bool Ub(DbOptions option) { return GetBoolOption(option, false); }
    /// <summary>The SQL dialect of the session (the Dialect option), or null for the engine's own.</summary>
    public Dialect a() { return GetDbOption(DbOptions.Dialect) as Dialect; }
    /// <summary>True when the session passes queries through as written (QueryPassthrough).</summary>
    public bool HJ() { return SN("QueryPassthrough", false); }
    /// <summary>True when the session's log writes messages of the level (Verbosity).</summary>
    public bool UW(int level) { return level <= GetIntOption("Verbosity", 1); }
    public int GetConnectionTimeout() { return GetIntOption("Timeout", 60); }
    public HubSpotConnector.SchemaList<string> ListConnectionPropertyNames() {
      HubSpotConnector.SchemaList<string> names = new HubSpotConnector.SchemaList<string>();
      IDataValueProvider keys = properties.GetKeys();
      while (keys.HasValue()) names.Add(Convert.ToString(keys.GetValue()));
      return names;
    }
    /// <summary>The properties a connection keeps (here: those given to this process' sessions).</summary>
    public static PropertyDefinition[] e(string filter) {
      string[] names = { "ExcelFile", "URI", "Header", "AllowFormula", "Recalculate", "Orientation", "DefineTables", "Logfile", "Verbosity" };
      List<PropertyDefinition> list = new List<PropertyDefinition>();
      foreach (string n in names) if (filter == null || AttributeMatcher.EqualsIgnoreCase(filter, n)) list.Add(new PropertyDefinition(n));
      return list.ToArray();
    }

    // ---- state
    public bool IsOpen() { return open; }
    public bool w() { return open; }
    /// <summary>Opens the session: a local workbook named by ExcelFile or URI must exist; the session gets its id.</summary>
    public virtual void Open() {
      string file = GetWorkbookPath();
      if (AttributeMatcher.IsNullOrEmpty(file)) {
        throw ExcelMessages.CreateException("ExcelException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", Array.Empty<object>());
      }
      // A remote workbook (sp://, s3://, ...) is fetched by the first command; only a local one must exist now.
      if (ConnectionTypeRegistry.DetectConnectionType(file, this) == StorageKind.PORTABLE && !File.Exists(file) && !Directory.Exists(file)) {
        throw new EngineException(501, "Error loading file: the file " + file + " was not found.");
      }
      // The workbook host keeps the session's open workbook under the session's id (_userconnection).
      if (AttributeMatcher.IsNullOrEmpty(GetConnectionProperty("_userconnection"))) SetConnectionProperty("_userconnection", Guid.NewGuid().ToString("N"));
      open = true;
    }
    /// <summary>Closes the session; an open one first disconnects its data access chain (which saves buffered changes).</summary>
    public virtual void Close() {
      bool wasOpen = open;
      open = false;
      if (wasOpen && dataAccess != null) dataAccess.Disconnect();
      // The local copy of a remote workbook (ExcelCommandBase.DownloadFile) goes with the session.
      string copy = (string) DataTypeConverter.dn(HK(), "TemporaryExcelFilePath");
      if (!AttributeMatcher.IsNullOrEmpty(copy)) { File.Delete(copy); DataTypeConverter.J(HK(), "TemporaryExcelFilePath", null); }
    }
    public void TestConnection() {
      Open();
      GetTables(null, null, null);
    }
    public Hashtable GetLastResult() { return lastResult; }
    public void SetIsolationLevel(int level) { isolationLevel = level; }
    public void BeginTransaction() { }
    public void CommitTransaction() { if (dataAccess != null) dataAccess.CommitTransaction(); }
    public void RollbackTransaction() { if (dataAccess != null) dataAccess.RollbackTransaction(); }
    /// <summary>A batch of executions of one statement with several parameter sets.</summary>
    public IBatchOperationMgr CreateBatchOperationMgr(SqlStatement statement) { return new BatchOperationMgr(this); }

    private sealed class BatchOperationMgr : IBatchOperationMgr {
      private readonly ConnectionContext2 connection;
      private readonly List<KeyValuePair<SqlParser, QueryParameterCollection>> batch = new List<KeyValuePair<SqlParser, QueryParameterCollection>>();
      private int[] affected = new int[0];
      private Exception[] errors = new Exception[0];

      public BatchOperationMgr(ConnectionContext2 connection) { this.connection = connection; }
      public void AddBatch(SqlParser query) { AddBatch(query, null); }
      public void AddBatch(SqlParser query, QueryParameterCollection parameters) { batch.Add(new KeyValuePair<SqlParser, QueryParameterCollection>(query, parameters)); }
      public void ClearBatch() { batch.Clear(); }
      /// <summary>Runs each entry on the session's data access; an entry that fails counts -1 and keeps its error.</summary>
      public int[] ExecuteBatch() {
        affected = new int[batch.Count];
        errors = new Exception[batch.Count];
        for (int i = 0; i < batch.Count; i++) {
          try {
            AdoStatement statement = new AdoStatement(connection, 1, batch[i].Key.GetOriginal());
            IResultSet rs = statement.jSH(batch[i].Value);
            affected[i] = rs == null ? 0 : rs.GetRowsAffected();
            if (rs != null) rs.Close();
          } catch (Exception e) {
            affected[i] = -1;
            errors[i] = e;
          }
        }
        return affected;
      }
      public int GetBatchAffectedRows(int index) { return affected[index]; }
      public Exception GetBatchError(int index) { return errors[index]; }
      public int GetBatchCount() { return batch.Count; }
    }
    public void SetLogSink(object sink) { logSink = sink; }
    public void SetSchemaDefinition(SchemaDefinitionBase definition) { schemaDefinition = definition; }
    public static void SetTokenStoreFactory(TokenStoreFactoryAdapter factory) { tokenStoreFactory = factory; }
    /// <summary>Answers a config request: "Name" reads a property, "Name=Value" sets it.</summary>
    public string Config(ConfigRequest request) {
      if (request.IsQuery()) return GetConnectionProperty(request.GetName());
      SetConnectionProperty(request.GetName(), request.GetValue());
      return "";
    }

    // ---- data access
    /// <summary>
    /// The settings records the session serves to its operations (as their "language.service"): "_connection" is its
    /// connection properties and, as "connectionobject", its id; any other name an empty record.
    /// </summary>
    public JsonNodeBuilder GetSettings(string name) {
      JsonNodeBuilder settings = new JsonNodeBuilder();
      if (!AttributeMatcher.EqualsIgnoreCase(name, "_connection")) return settings;
      DataTypeConverter.J(settings, this);
      settings.SetAttribute("connectionobject", GetConnectionProperty("_userconnection"));
      return settings;
    }
    public void SetDataAccess(IDataAccess access) { dataAccess = access; }
    public IDataAccess Fz() { return dataAccess; }
    public StatementFactory dW() { return new StatementFactory(); }
    private readonly TableStorage tempTables = new TableStorage();
    /// <summary>The session's temporary (#TEMP) tables.</summary>
    public TableStorage GetStorage() { return tempTables; }
    public TableStorage GetTempTables() { return tempTables; }
    public TableStorage dX() { return tempTables; }

    // ---- log
    public ILogger GetLogger() {
      string file = GetConnectionProperty("Logfile");
      return AttributeMatcher.IsNullOrEmpty(file) ? null : Logger.GetLogger(file);
    }
    public void Log(int level, string message) {
      ILogger logger = GetLogger();
      if (logger != null && level <= GetIntOption("Verbosity", 1)) logger.Log(level, "", message);
    }
    public void f(int level, string message) { Log(level, message); }
    /// <summary>Logs a message at a level (SH and SM take the level second).</summary>
    public void SH(string message, int level) { Log(level, message); }
    public void SM(object message, int level) { Log(level, Convert.ToString(message, CultureInfo.InvariantCulture)); }
    /// <summary>Logs a formatted message of a module at a level.</summary>
    public void jE(int level, string module, string format, object[] args) {
      Log(level, "[" + module + "] " + (args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args)));
    }
    /// <summary>Logs a message with its level name and module.</summary>
    public void jE(string message, int level, string type, string module) { Log(level, "[" + type + "] [" + module + "] " + message); }
    /// <summary>A boolean connection property, or the default.</summary>
    public bool SN(string name, bool def) { return GetBoolProperty(name, def); }
    /// <summary>An integer connection property, or the default.</summary>
    public int SX(string name, int def) { return GetIntOption(name, def); }

    // ---- metadata: the sheets of the workbook are its tables, the first row names the columns
    public string GetCatalogName() { return "CData"; }
    public string GetSchemaName() { return "Excel"; }
    public CatalogInfo[] GetCatalogs() { return new CatalogInfo[0]; }
    public SchemaInfo[] GetSchemas(string catalog) { return new SchemaInfo[0]; }
    public TableInfo[] GetTables(string catalog, string schema, string table) {
      List<TableInfo> tables = new List<TableInfo>();
      WorkbookSettingsBridge book = OpenWorkbook();
      try {
        for (int i = 0; i < book.GetOffset(); i++) {
          book.SetLimit(i);
          string name = book.GetFormat();
          // The table's "sheet" extra info names the sheet the commands read and write.
          if (table == null || AttributeMatcher.EqualsIgnoreCase(table, name)) tables.Add(new TableInfo(GetCatalogName(), GetSchemaName(), name, "TABLE", null, null, false, new Hashtable { { "sheet", name } }));
        }
      } finally {
        book.Clear();
      }
      return tables.ToArray();
    }
    public TableInfo[] GetViews(string catalog, string schema, string view) { return new TableInfo[0]; }
    public ColumnInfo[] GetColumns(string catalog, string schema, string table) {
      // The columns the workbook's header command lists (ListColumns): a sheet, a range ("Sheet#A1:B5",
      // "Sheet!A1:B5") or a defined name has the columns of its first row, typed by TypeDetectionScheme.
      if (!open) Open();
      ColumnInfo[] listed;
      if (statementColumns != null && statementColumns.TryGetValue("" + table, out listed)) return listed;
      // A range without a row ("Sheet#ZZ") has no header row, as the workbook model says.
      SheetReference range = SheetReference.Parse(table);
      if (range != null && range.Bounds.StartRow < 1) throw new EngineException(511, "Row is out of range.");
      JsonNodeBuilder input = new JsonNodeBuilder();
      input.SetAttribute("TableName", table);
      List<ColumnInfo> columns = new List<ColumnInfo>();
      foreach (JsonNodeBuilder c in new CoreDataAccess(this, null).Run("MELMETRO.EXCELADOOPS.LISTCOLUMNS", input, null).GetRecords()) {
        string name = c.jlu("ColumnName");
        if (AttributeMatcher.EqualsIgnoreCase(name, "RowId")) continue;
        // The column letter is the column's internal name, the name the sheet commands read and write it under.
        int type = TicksOffset.GetDataType(c.jlu("DataTypeName"));
        columns.Add(new ColumnInfo(columns.Count, GetCatalogName(), GetSchemaName(), table, name, type, type, 255, 0, 0, false, false, false, true, false, false, false, null, null, new Hashtable { { "internalcolumnname", c.jlu("InternalColumnName") } }));
      }
      // Each row is addressed by its RowId, the last column.
      if (columns.Count > 0) columns.Add(new ColumnInfo(columns.Count, GetCatalogName(), GetSchemaName(), table, "RowId", (int)DataType.INT, (int)DataType.INT, 10, 0, 0, false, false, false, false, true, true, false, null, null, new Hashtable { { "internalcolumnname", "RowId" } }));
      if (statementColumns != null) statementColumns["" + table] = columns.ToArray();
      return columns.ToArray();
    }
    public SpInfo[] GetProcedures(string catalog, string schema, string procedure) { return new SpInfo[0]; }
    public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure) { return new SpParameterInfo[0]; }
    /// <summary>The parameters of a procedure, as the session's data access chain reports them.</summary>
    public SpParameterInfo[] GetProcedureParameterMetadata(string catalog, string schema, string procedure) {
      return dataAccess == null ? GetProcedureParameters(catalog, schema, procedure) : dataAccess.GetProcedureParameters(catalog, schema, procedure);
    }
    /// <summary>The procedures the data access chain reports under a name; exact keeps only those named so (without case).</summary>
    public ProcedureInfo T(string catalog, string schema, string procedure, bool exact) {
      SpInfo[] found = dataAccess == null ? GetProcedures(catalog, schema, procedure) : dataAccess.GetProcedures(catalog, schema, procedure);
      ProcedureInfo procedures = new ProcedureInfo();
      foreach (SpInfo info in found ?? new SpInfo[0]) {
        if (!exact || AttributeMatcher.EqualsIgnoreCase(info.GetProcedureName(), procedure)) procedures.Add(info);
      }
      return procedures;
    }
    public object GetDbOption(DbOptions option) { return DbOptionBuilder.Current == null ? null : DbOptionBuilder.Current.GetConfig(option); }
    public void RegisterFunction(IFunction function) { functions.Add(function); }
    public IFunctionResolver GetFunctionResolver(SqlStatement statement) { return null; }

    /// <summary>A schema table for a GetSchema collection: Tables and Columns list the workbook.</summary>
    public DataTable GetSchemaTable(string collection, string[] restrictions) {
      DataTable result = new DataTable(collection);
      string table = restrictions != null && restrictions.Length > 2 ? restrictions[2] : null;
      if (AttributeMatcher.EqualsIgnoreCase(collection, MetaDataCollectionNames.MetaDataCollections)) {
        foreach (string c in new[] { "CollectionName", "NumberOfRestrictions", "NumberOfIdentifierParts" }) result.Columns.Add(c);
        result.Rows.Add(MetaDataCollectionNames.MetaDataCollections, 0, 0);
        result.Rows.Add(MetaDataCollectionNames.Tables, 3, 3);
        result.Rows.Add(MetaDataCollectionNames.Columns, 3, 4);
      } else if (AttributeMatcher.EqualsIgnoreCase(collection, "Tables")) {
        foreach (string c in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" }) result.Columns.Add(c);
        foreach (TableInfo t in GetTables(null, null, table)) result.Rows.Add(t.GetCatalogName(), t.GetSchemaName(), t.GetTableName(), t.GetTableType());
      } else if (AttributeMatcher.EqualsIgnoreCase(collection, "Columns")) {
        foreach (string c in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION", "DATA_TYPE" }) result.Columns.Add(c);
        foreach (TableInfo t in GetTables(null, null, table)) {
          foreach (ColumnInfo c in GetColumns(null, null, t.GetTableName())) result.Rows.Add(c.GetCatalogName(), c.GetSchemaName(), c.GetTableName(), c.GetColumnName(), c.GetOrdinal() + 1, c.GetDataTypeName().ToLowerInvariant());
        }
      } else {
        throw new ArgumentException("The collection " + collection + " is not supported.");
      }
      return result;
    }

    private string GetWorkbookPath() {
      // A remote workbook is read from the local copy the first command downloaded (ExcelCommandBase.DownloadFile).
      string downloaded = (string) DataTypeConverter.dn(HK(), "TemporaryExcelFilePath");
      if (!AttributeMatcher.IsNullOrEmpty(downloaded)) return downloaded;
      string file = GetConnectionProperty("ExcelFile");
      if (AttributeMatcher.IsNullOrEmpty(file)) file = GetConnectionProperty("URI");
      if (file != null && file.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) file = new Uri(file).LocalPath;
      return file;
    }
    private WorkbookSettingsBridge OpenWorkbook() {
      if (!open) Open();
      WorkbookSettingsBridge book = new WorkbookSettingsBridge(null, new object());
      book.SetText(GetWorkbookPath());
      return book;
    }
  }
}
