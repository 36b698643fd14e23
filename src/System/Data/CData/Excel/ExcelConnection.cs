using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using EvdeFen.Sql;
using SharePointConnector;
using System.Data;
using System.Data.Common;
using System.Data.CData.Excel;
using LicenseProvider = SharePointConnector.LicenseProvider;

namespace System.Data.CData.Excel {
/// <summary>
///	The ADO.NET connection class for working with Excel files.
/// </summary>
[DesignerAttribute("System.Data.CData.Excel.ExcelConnectionDesigner, System.Data.CData.Excel.Designer, Version=23.0.0.0, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
[ToolboxItem("System.Data.CData.Excel.ExcelConnectionToolboxItem, System.Data.CData.Excel.Designer, Version=23.0.0.0, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
public class ExcelConnection : ConnectionBase, IDbConnection, ICloneable {

/// <summary>
///	Represents the connection string for the data provider. The connection string is a semicolon-separated list of property-value pairs.
/// </summary>
internal ExcelConnectionStringBuilder connString;

  #region [Runtime License/Evaluation Handling Code] 
  string rtk;
  bool rtk_pass;

  private ExcelTransaction _transaction;

  static readonly object licenseManagerLock = new Object();
  #endregion

  static ExcelConnection() {
    ResourceHelper.SetLanguage("en");
  }

  public ExcelConnection() : this("") {
  }

  public ExcelConnection(ExcelConnectionStringBuilder settings)
  : this(settings.ConnectionString, null) {
  }

  public ExcelConnection(ExcelConnectionStringBuilder settings, String rtk)
  : this(settings.ConnectionString, rtk) {
  }

  public ExcelConnection(String connectionString)
  : this(connectionString, null) {
  }

  int daysLeft = -1;

  public ExcelConnection(String connectionString, string rtk) {
    _ConnString = connectionString;
    try {
      // The scan is only attempted when the raw text contains "OEMKey" in any letter case. Any
      // parse or validation exception is swallowed, so a bad key falls through to the runtime-key
      // path instead of failing construction.
      if (!AttributeMatcher.IsNullOrEmpty(connectionString) && connectionString.IndexOf("OEMKey", StringComparison.CurrentCultureIgnoreCase) > -1) {
        ConnectionStringParser parser = new ConnectionStringParser(connectionString);
        ConnectionStringPair argument;
        while ((argument = parser.Next()) != null) {
          if (AttributeMatcher.EqualsIgnoreCase("OEMKey", argument.Name)) {
            String oemkeyValue = argument.Value;
            // A key written without a value stops the scan, and no further pairs are examined.
            if (oemkeyValue == null) {
              break;
            }
            if (LicenseProvider.ValidateOemKey(oemkeyValue)) {
              rtk_pass = true;
              // A valid OEM key returns before the rtk argument is stored, so a runtime key passed
              // alongside it is ignored.
              return;
            }
            // _g is not assigned in the constructor shown, so this lookup depends on it having
            // been set elsewhere. Any exception it raises is caught by the outer handler.
            if (!(AttributeMatcher.IsNullOrEmpty(_g.GetConnectionProperty("logfile")))) {
              try {
                Logger.GetLogger(_g.GetConnectionProperty("logfile")).Write(0, "Error validating license: " + Environment.StackTrace);
              }
              catch (Exception e) {}
            }
            break;
          }
        }
      }
    } catch (Exception ex) {}

    if (rtk != null) {
      this.rtk = rtk;
      // rtk_pass is set only when ValidateRuntimeLicense returns normally. If it throws, the
      // exception leaves the constructor.
      LicenseProvider.ValidateRuntimeLicense(14, typeof(ExcelConnection), rtk, ref daysLeft);
      rtk_pass = true;
      return;
    }
  }

  /// <summary>
  ///	Event fired when a message is logged.
  /// </summary>
  public new event LogEventHandler Log {
    add { _Log += value; }
    remove { 
      // Once the last handler is removed, the log sink on the open handle is detached so logging
      // no longer produces events.
      _Log -= value;
      if (_Log == null && _g != null) {
        _g.SetLogSink(null);
      }
    }
  }

  /// <summary>
  ///	Event fired when a schema transform is processed in localizing synchronization.
  /// </summary>
  public event SyncTransformEventHandler SyncTransformSchema {
    add { SyncTransformSchemaInternal = (SyncTransformEventHandler) Delegate.Combine(SyncTransformSchemaInternal, value); }
    remove { SyncTransformSchemaInternal = (SyncTransformEventHandler) Delegate.Remove(SyncTransformSchemaInternal, value); }
  }

  /// <summary>
  ///	Runtime license key generated from the development license to be provided at the time of use to bypass license validation.
  /// </summary>
  [Description("Runtime license key (derived automatically from the development license).")]
  [Category("Excel")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Browsable(false)]
  [DefaultValue("")]
  public string RuntimeLicense {
    get {
      // A non-empty key is returned as is. Otherwise one is fetched and stored in rtk, so later
      // reads skip the provider. Failures are swallowed and the getter returns "".
      if (rtk != null && rtk.Length > 0) {
        return rtk;
      }
      try {
        int val = 0;
        rtk = LicenseProvider.GetRuntimeLicense(14, typeof(ExcelConnection), ref val);
      }
      catch (Exception e) {}
      if (rtk != null) {
        return rtk;
      }
      return "";
    }
    set {

      // A null or empty value leaves the current key unchanged.
      if (value != null && value.Length > 0) {
        rtk = value;
      }

      // "-" is the only value that clears a stored key. It is checked after the assignment above,
      // so it overrides it.
      if ("-".Equals(value)) {
        rtk = null;
      }
    }
  }

  public bool CheckRuntimeLicense {
    get {
      // Only a provider result of 0 counts as passing.
      if (LicenseProvider.CheckRuntimeLicense(14, rtk) == 0) {
        return true;
      }
      return false;
    }
  }

  /// <summary>
  ///	Represents the connection string for the data provider. The connection string is a semicolon-separated list of property-value pairs.
  /// </summary>
  internal override DbConnectionStringBuilder ConnString {
    get {
      if (connString == null) {
        // The pool cache is keyed by the raw connection string text, so two strings that differ
        // only in spacing or property order count as different entries.
        ConnectionCacheEntry cached = ConnectionPoolManager.GetInstance().GetCacheEntry(this._ConnString);
        if (cached != null && cached.Settings != null) {
          connString = (ExcelConnectionStringBuilder) cached.Settings;
          return connString;
        }
        connString = new ExcelConnectionStringBuilder(_ConnString);
        return connString;
      }

      // Whenever connString is already set, it is rebuilt from _ConnString, so edits made to the
      // previous builder object are not kept. A cached pool entry's settings are reused only on
      // the first access.
      connString = new ExcelConnectionStringBuilder(_ConnString);
      return connString;
    }
  }

  /// <summary>
  /// Represents the connection string for the data provider. The connection string is a semicolon-separated list of property-value pairs.
  /// </summary>
  public override string ConnectionString {
    get {

      return ((ExcelConnectionStringBuilder) ConnString).ConnectionString;

    }
    set {

        // Setting the string first closes the connection, which disposes any open transaction. The
        // new string is not applied until the next Open.
        Close();
        _ConnString = value;

    }
  }

  internal override ConnectionContext2 DataConnection {
    get {
      // The handle is created lazily, so reading timeout or catalog on a fresh connection builds
      // _g as a side effect.
      if (_g == null) {
        Initialize();
      }
      return _g;
    }
  }

  /// <summary>
  /// The time to wait while establishing a connection before terminating the attempt and generating an error.
  /// </summary>
  public override int ConnectionTimeout {
    get { return DataConnection.GetConnectionTimeout(); }
  }

  /// <summary>
  /// The name of the database currently specified by the connection.
  /// </summary>
  public override string Database {
    get { return DataConnection.GetCatalogName(); }
  }

  /// <summary>
  /// Get the data source of the driver.
  /// </summary>
  public override string DataSource {
    get { return ProviderInfo.ProductName; }
  }

  /// <summary>
  /// The provider factory.
  /// </summary>
  protected override DbProviderFactory DbProviderFactory {
    get {
      return this.ProviderFactory;
    }
  }

  /// <summary>
  /// The factory that returns a data adapter.
  /// </summary>
  public ExcelProviderFactory ProviderFactory {
    get {
      return ExcelProviderFactory.Instance;
    }
  }

  /// <summary>
  /// Returns the server version.
  /// </summary>
  public override string ServerVersion {
    get {
      return "23.0.8839.0";
    }
  }

  /// <summary>
  /// Returns the connection state.
  /// </summary>
  /// <returns>
  /// Return object is based on the System.Data.ConnectionState enumeration.
  /// </returns>
  public override ConnectionState State {
    get {
      // A handle that does not exist yet reports Closed, the same as one that was closed
      // explicitly.
      if (_g == null || !_g.IsOpen()) {
        return ConnectionState.Closed;
      }
      return ConnectionState.Open;
    }
  }

  protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
    return this.BeginTransaction(isolationLevel);
  }

  /// <summary>
  ///	Register a custom function. For more information, see CData.Sql.Function.
  /// </summary>
  public static void RegisterFunction(EvdeFen.Sql.IFunction function)
  {
    FunctionRegistry2.Register(function);
  }

  public new ExcelTransaction BeginTransaction(IsolationLevel isolationLevel) {
    try {
      // Starting a transaction opens the connection implicitly if it is not already open.
      if (State != ConnectionState.Open) {
        Open();
      }

      // When the data source does not report transaction support, a transaction object is still
      // returned, but no isolation level is set and no transaction is started on the handle.
      if (_g.GetBooleanOption(DbOptions.SupportTransaction, false)) {
        this._g.SetIsolationLevel((int)isolationLevel);
        this._g.BeginTransaction();
        // Only the most recent transaction is tracked, so starting another replaces the reference
        // without disposing the earlier one.
        this._transaction = new ExcelTransaction(this, isolationLevel);
      } else {
        this._transaction = new ExcelTransaction(this);
      }
    }
    catch (Exception e) {
      throw ErrorMessages4.WrapAsExcelException(e);
    }
    return this._transaction;
  }

  /// <summary>
  /// With this method the Connection will participate in the specified transaction.
  /// </summary>
  /// <param name="transaction">
  /// A System.Transactions.Transaction object representing the transaction ti enlist in.
  /// </param>
  public override void EnlistTransaction(System.Transactions.Transaction transaction) {
  }

  /// <summary>
  /// Changes the current database for an open connection.
  /// </summary>
  /// <param name="databaseName">
  /// The name of the new database to use.
  /// </param>
  public override void ChangeDatabase(string databaseName){
  }

  /// <summary>
  /// Closes the connection.
  /// </summary>
  public override void Close() {
    try {
        // The transaction is disposed before the base close, while the handle is still open.
        if(this._transaction != null) {
            this._transaction.Dispose();
            this._transaction = null;
        }
        // The state is captured before closing so that StateChange fires only on an actual
        // transition, never when an already closed connection is closed again.
        ConnectionState eState = State;
        base.Close();
        if (eState != State) {
          OnStateChange(new StateChangeEventArgs(eState, State));
        }
    }
    catch (Exception e) {
      throw ErrorMessages4.WrapAsExcelException(e);
    }
  }

  protected override DbCommand CreateDbCommand() {
    return new ExcelCommand("", this);
  }

  /// <summary>
  /// Creates and returns a DbCommand object associated with the connection.
  /// </summary>
  /// <returns>
  /// A DbCommand object.
  /// </returns>
  public new ExcelCommand CreateCommand() {
    return new ExcelCommand("", this);
  }

  /// <summary>
  /// Opens a database connection with the property settings specified by the ConnectionString.
  /// This method creates the required Dataset.
  /// </summary>
  public override void Open() {

    if (State == ConnectionState.Open) {
      return;
    }

    try {
      // Properties are loaded from the string only when no pool entry exists yet. A pooled
      // connection reuses the cached settings.
      if (ConnectionPoolManager.GetInstance().GetCacheEntry(this._ConnString) == null) {
        InitializeProperties();
      }
      ConnectionState eState = State;
      base.Open();
      if (eState != State) {
        OnStateChange(new StateChangeEventArgs(eState, State));
      }
    } catch(ArgumentException) {
      throw;
    } catch(DbException) {
      throw;
    } catch(Exception e) {
      throw ErrorMessages4.WrapAsExcelException(e);
    }
  }

  internal override void Initialize()
  {
    // Properties must be loaded before the handle is created, because SetProperties hands _props
    // to it.
    InitializeProperties();

    _g = new DefaultConnectionHandle(ProviderInfo.EditionName);
    _g.SetProperties(_props);
  }
  internal void ValidateLicense()
  {
    if (rtk_pass == false) {
      // Key source priority: a key given to the constructor or setter, then the RTK from the
      // connection string, then the "rtk" connection property. Each later source is used only if
      // rtk is still empty.
      if (!string.IsNullOrEmpty(connString.RTK) && string.IsNullOrEmpty(rtk)) {
        rtk = connString.RTK;
      }
      if (string.IsNullOrEmpty(rtk)) {
        rtk = _g.GetConnectionProperty("rtk");
      }
      String oemkeyValue = _g.GetConnectionProperty("OEMKey");
      if (!AttributeMatcher.IsNullOrEmpty(oemkeyValue)) {
        if (LicenseProvider.ValidateOemKey(oemkeyValue)) {
          rtk_pass = true;
          // The "DataSync_" prefix check is case-insensitive and only applies to a key that has
          // passed validation. It reads the row limit from an option and keeps the current limit
          // as the default.
          if (AttributeMatcher.StartsWith(oemkeyValue, "DataSync_", false)) {
            _g.RowsLimit = _g.GetIntegerOption("TrialVersionRowsLimit", _g.RowsLimit);
          }
        } else {
          String logFile = _g.GetConnectionProperty("logfile");
          if (!AttributeMatcher.IsNullOrEmpty(logFile)) {
            try {
              Logger.GetLogger(logFile).Write(0, "Error validating license: " + Environment.StackTrace);
            }
            catch (Exception ex) {}
          }
        }
      }
      // An OEM key that is invalid or absent falls through to runtime validation here. A failure
      // is logged when a log file is configured and then rethrown with its stack intact.
      if (!rtk_pass) {
        try {
          LicenseProvider.ValidateRuntimeLicense(14, typeof(ExcelConnection), rtk, ref daysLeft);
          rtk_pass = true;
        }
        catch (Exception e) {
          String logFile = _g.GetConnectionProperty("logfile");
          if (!AttributeMatcher.IsNullOrEmpty(logFile)) {
            try {
              Logger.GetLogger(logFile).Write(0, "Error validating license: " + e.Message);
            }
            catch (Exception ex) {}
          }
          throw;
        }
      }
    }
  }
  /// <summary>
  /// Gets the last result from running the command.
  /// </summary>
  /// <returns>A Hashtable object containing the information, for example, whether or not the stored procedure ran successfully, returned by the stored procedure's return value.</returns>
  public Hashtable GetLastResult()
  {
    return base.GetLastResultCore();
  }

  /// <summary>
  /// Test the connection with the connection properties before opening the connection.
  /// </summary>
  public void TestConnection() {
    TestConnectionCore();
  }

  /// <summary>
  /// Sets the value of a connection property.
  /// </summary>
  /// <param name="name">The name of the connection property.</param>
  /// <param name="value">The value of the connection property to assign.</param>
  public void SetConnectionProperty(string name, object value) {
    _props.Set(AttributeMatcher.NormalizeName(name), value);

    // The non-short-circuit & evaluates name.StartsWith even when _g is null, so a null name
    // throws here. Only names beginning with "_modify_" are pushed to an existing handle, and
    // their values are converted to strings.
    if (_g != null & name.StartsWith("_modify_")) {
      _g.SetConnectionProperty(AttributeMatcher.NormalizeName(name), "" + value);
    }
  }
  
  /// <summary>
  /// Returns schema information for the data source of this connection.
  /// </summary>
  /// <returns>
  /// A DataTable object containing the schema information.
  /// </returns>
  public override DataTable GetSchema() {
    return GetSchema(MetaDataCollectionNames.MetaDataCollections);
  }

  /// <summary>
  /// Returns schema information for the data source of this connection.
  /// </summary>
  /// <returns>
  /// A DataTable object containing the schema information.
  /// </returns>
  public override DataTable GetSchema(String collection) {
    return GetSchema(collection, null);
  }

  public override DataTable GetSchema(String collection, String[] restrictions) {
    try {
      return SchemaInternal(collection, restrictions);
    } catch(DbException) {
      throw;
    }catch (Exception e) {
      throw ErrorMessages4.WrapAsExcelException(e);
    }
  }

  #region [Config]
  /// <summary>
  /// Sets, gets, or resets configuration settings.
  /// </summary>
  /// <param name="config">
  /// A semicolon separated string of configuration commands.
  /// </param>
  /// <returns>
  /// Returns any return values applicable to executed commands. The commands SET and GET are supported.
  /// </returns>
  public String Config(String config) {
    var cmd = new ConfigRequest(config);
    return ExecuteConfig(cmd);
  }
  #endregion

  /// <summary>
  ///	Releases all pooled connections to Excel data sources associated with the specified connection.
  /// </summary>
  public static void ClearPool(ExcelConnection connection) {
    if (connection != null) {
      // Pools are cleared by this connection's raw string, matching the key used by GetCacheEntry.
      ConnectionPoolManager.GetInstance().ClearPool(connection._ConnString);
    }
  }

  /// <summary>
  /// Releases all pooled connections to Excel data sources.
  /// </summary>
  public static void ClearAllPools() {
    ConnectionPoolManager.GetInstance().ClearAll();
  }

  #region Methods - ICloneable
  public object Clone() {
    // The clone carries the explicit or cached runtime key but not rtk_pass, handlers or
    // properties that were set directly.
    return new ExcelConnection(ConnectionString, rtk);
  }
  #endregion

  public void SetSchemaDefinition(ISchemaDefinition schemaDefinition)
  {
    if (schemaDefinition == null)
    {
      // Both overloads call _g directly, so they require the handle to exist already, for example
      // after Open or after reading DataConnection.
      _g.SetSchemaDefinition(null);
    }
    else
    {
      _g.SetSchemaDefinition(new SchemaProvider(schemaDefinition));
    }
  }
  public void SetSchemaDefinition(Object schemaDefinition)
  {
    if (schemaDefinition == null)
    {
      _g.SetSchemaDefinition(null);
    }
    else
    {
      _g.SetSchemaDefinition(new ObjectSchemaDefinitionAdapter(schemaDefinition));
    }
  }
  /// <summary>
  ///	Set a custom logger implementing the ILogger interface. For more information, please see CData.Logger.ILogger.
  /// </summary>
  public void SetCustomLogger(Object customLogger)
  {
    CustomLogger = customLogger;
  }

  /// <summary>
  /// Gets a List of warnings generated by the last executed DbCommand.
  /// </summary>
  /// <returns>A List of SQLWarning objects containing warnings.</returns>
  public List<SQLWarning> GetWarnings()
  {
    return null;
  }

  /// <summary>
  /// Clears all warnings reported for the DbConnection object.
  /// </summary>
  public void ClearWarnings()
  {
  }

  /// <summary>
  ///	Configure managed token persistence to be created by factory when opening internal connections to enable migrating storage format across versions of the library.
  /// </summary>
  public static void SetTokenStoreFactory(object factory)
  {
    if (factory == null) {
      // The argument to ArgumentNullException is taken as the parameter name, not the message.
      throw new ArgumentNullException("Cannot assign null token store factory on connection");
    }
    // The factory is static and global, so it affects every connection created afterwards.
    ConnectionContext2.SetTokenStoreFactory(new TokenStoreFactoryAdapter(factory));
  }

  private void InitializeProperties() {
    ExcelConnectionStringBuilder cs = (ExcelConnectionStringBuilder)ConnString;

    // The first captured user input properties are kept, and later initialisations do not
    // overwrite them.
    if (UserInputProperties == null) {
      UserInputProperties = cs.UserInputProperties;
    }

    cs.PropertyManagerInternal.ApplyTo(_props);

    // Undocumented properties are applied after the documented ones, so they win when names
    // collide after normalisation.
    foreach (KeyValuePair<string, string> kvp in cs.UndocumentedProperties) {
      _props.Set(AttributeMatcher.NormalizePropertyName(kvp.Key), kvp.Value);
    }
  }
}
}
