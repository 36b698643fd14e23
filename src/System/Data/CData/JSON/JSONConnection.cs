/*
 * Defines a database connection for a JSON data provider whose constructors and Open path also
 * check a license before any work is done. Settings flow from the connection string into a string
 * builder (ConnString), are copied into the shared Connection_Props table by InitializeProperties,
 * and are then loaded into a SessionConnection created lazily by Initialize, which does the real
 * connecting, logging and transactions. License state is kept in rtk, rtk_pass and daysLeft: the
 * constructor may settle it early, otherwise ValidateLicense settles it once the session exists.
 * Open, Close and BeginTransaction wrap base-class and session calls, fire StateChange only on a
 * real change, and pass most failures through ExceptionTranslator.
 */
namespace System.Data.CData.JSON {
  using System;
  using System.Data;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data.Common;
  using System.Security;
  using System.Drawing;
  using System.Drawing.Design;
  using System.Resources;
  using System.Transactions;
  using global::EvdeFen.Sql;
  using App.Licensing;

  /// <summary>
  /// The LicenseProvider named here is the one System.ComponentModel.LicenseManager consults when
  /// the constructor calls LicenseManager.Validate for this type.
  /// </summary>
  [System.ComponentModel.LicenseProvider(typeof(JSONConnectionExtraValues))]
  [System.ComponentModel.Designer("System.Data.CData.JSON.JSONConnectionDesigner, System.Data.CData.JSON.Designer, Version=22.0.0.40, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
  [System.ComponentModel.ToolboxItem("System.Data.CData.JSON.JSONConnectionToolboxItem, System.Data.CData.JSON.Designer, Version=22.0.0.40, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
  public class JSONConnection : DataConnectionBase, IDbConnection, IDisposable, ICloneable {
    /// <summary>
    /// Runtime license key, either passed to the constructor, assigned through RuntimeLicense, or
    /// filled in later by ValidateLicense from the connection string or session properties; Clone
    /// passes it on to the copy.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Most recent transaction from BeginTransaction; Close disposes it and clears it. A second
    /// BeginTransaction replaces the reference without disposing the first.
    /// </summary>
    private JSONTransaction _transaction;

    /// <summary>
    /// Fixed informational text for designers; the setter is empty, so assigned values are
    /// discarded and the getter never changes.
    /// </summary>
    [ParenthesizePropertyName(true)]
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("CData ADO.NET Provider for JSON 2022 - www.provider.example")]
    [Editor(typeof(AboutJSONConnectionTypeEditor), typeof(UITypeEditor))]
    public string About {
      get {
        return "CData ADO.NET Provider for JSON 2022 [Build 8257]";
      }
      set {
      }
    }

    /// <summary>
    /// Runs once per process before the first use of the type, so every instance shares the "en"
    /// locale setup.
    /// </summary>
    static JSONConnection() {
      LocalizationSetup.SetSystemLocale("en");
    }
    /// <summary>
    /// All public constructors funnel into the (string, string) constructor; this one uses an empty
    /// connection string and no runtime key.
    /// </summary>
    public JSONConnection() : this("") {
    }
    ~JSONConnection() {
    }
    /// <summary>
    /// The builder is read at once for its ConnectionString, so a null builder throws
    /// NullReferenceException here, before any license logic runs.
    /// </summary>
    public JSONConnection(JSONConnectionStringBuilder settings) : this(settings.ConnectionString) {
    }
    public JSONConnection(JSONConnectionStringBuilder settings, String rtk) : this(settings.ConnectionString, rtk) {
    }
    public JSONConnection(string connectionString) : this(connectionString, null) {
    }

    /// <summary>
    /// Cached builder returned by ConnString; ValidateLicense reads its RTK value directly, so
    /// ConnString must have been read (InitializeProperties does this) before ValidateLicense runs.
    /// </summary>
    internal JSONConnectionStringBuilder connString = null;
    /// <summary>
    /// Set once any license check has passed; ValidateLicense returns at once when it is true, so a
    /// successful check is not repeated.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// Filled in by reference by ValidateActivation; -1 until a call writes a value.
    /// </summary>
    private int daysLeft = -1;
    /// <summary>
    /// Stores the connection string, then tries three license routes in turn: a valid OEMKey entry
    /// in the string ends the constructor at once, a supplied rtk is validated directly, and
    /// otherwise System.ComponentModel.LicenseManager validates the type.
    /// </summary>
    public JSONConnection(string connectionString, string rtk) {
      ConnectionStr = connectionString;

      try {
        // A cheap substring test first: the entry parse below runs only when the text "OEMKey"
        // appears anywhere in the string, in any case.
        if (!PlatformFilter.IsNullOrEmpty(connectionString) && connectionString.IndexOf("OEMKey", StringComparison.CurrentCultureIgnoreCase) > -1) {
          ConnectionKeyReader sp = new ConnectionKeyReader(connectionString);
          LicenseKeyEntry setting;
          // Reads entries one at a time until Next returns null; only the first entry whose name
          // equals OEMKey, ignoring case, is looked at, because both paths inside leave the loop.
          while ((setting = sp.Next()) != null) {
            if (PlatformFilter.EqualsIgnoreCase("OEMKey", setting.Name)) {
              string oemkey = setting.Value;
              if (oemkey != null) {
                // A valid key marks the license as passed and returns, so the rtk and
                // LicenseManager checks below are skipped entirely for this instance.
                if (LicenseValidator.IsValidOEMKey(oemkey)) {
                  rtk_pass = true;
                  // Returning here also leaves lob unset and rtk null, which is what later code
                  // sees for OEM-key connections.
                  return;
                } else {
                  
                  if (!PlatformFilter.IsNullOrEmpty(dataConnectionObject.GetConnectionProperty("logfile"))) {
                    try {
                      LogWriterFactory.GetLogger(dataConnectionObject.GetConnectionProperty("logfile")).Log(0, "Error validating license: " + System.Environment.StackTrace);
                    } catch (Exception) {
                    }
                  }
                }
              }
              // An invalid or null key value stops the scan without passing; control falls through
              // to the rtk and LicenseManager checks below.
              break;
            }
          }
        }
      }
      catch(Exception) {}

      // With an explicit key, ValidateActivation runs outside any try block, so a rejected key
      // makes the constructor throw; rtk_pass is set only when it returns normally.
      if (rtk != null) {
        this.rtk = rtk;
        LicenseValidator.ValidateActivation(17, typeof(JSONConnection), rtk, ref daysLeft);
        rtk_pass = true;
      } else {
        // At runtime the LicenseManager check is best effort: its exceptions are swallowed and
        // rtk_pass stays false, leaving the decisive check to ValidateLicense. At design time (the
        // else branch) failures propagate out of the constructor.
        if (System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
          // LicenseManager.CurrentContext is process-wide, so the swap, validate and restore steps
          // are serialized on the LicenseManager type to stop two constructors from overwriting
          // each other's context.
          lock (typeof(LicenseManager)) {
            LicenseContext oldContext = LicenseManager.CurrentContext;
            try {
              // A custom context is installed and locked with the private key object so no other
              // code can replace it while Validate runs.
              LicenseManager.CurrentContext = new LicenseContextImpl();
              LicenseManager.LockContext(licenseManagerLock);
              LicenseManager.Validate(typeof(JSONConnection), this);
            } catch (Exception) {
              // Ignore exceptions during legacy license validation.
            } finally {
              LicenseManager.UnlockContext(licenseManagerLock);
              // Unlock happens before restoring, because LicenseManager refuses to change
              // CurrentContext while the context is locked; the finally block guarantees both even
              // when Validate throws.
              LicenseManager.CurrentContext = oldContext;
            }
          }
        } else {
          // Design-time path: the returned License is kept in lob, and any validation exception
          // leaves the constructor.
          lob = LicenseManager.Validate(typeof(JSONConnection), this);
        }
      }
    }

    private License lob;
    /// <summary>
    /// Key object passed to LicenseManager.LockContext and UnlockContext; one static instance is
    /// shared so the unlock matches the lock across all instances.
    /// </summary>
    static readonly object licenseManagerLock = new Object();

    /// <summary>
    /// Log handlers are stored in the base-class LogEvent delegate.
    /// </summary>
    public event DataConnectionBase.LogEventHandler Log {
      add {
        LogEvent += value;
      }
      remove {
        LogEvent -= value;
        // When the last handler is removed and a session exists, the session's logger is cleared
        // so it stops producing log callbacks nobody receives.
        if(LogEvent == null && dataConnectionObject != null)
          dataConnectionObject.SetLogger(null);
      }
    }

    /// <summary>
    /// Both SyncTransform events keep their handlers in base-class delegate fields through
    /// Delegate.Combine and Remove; removing a handler that was never added leaves the field
    /// unchanged.
    /// </summary>
    public event SyncTransformEventHandler SyncTransformSchema {
      add {
        evSyncTransformSchema = (SyncTransformEventHandler)System.Delegate.Combine(evSyncTransformSchema, value);
      }
      remove {
        evSyncTransformSchema = (SyncTransformEventHandler)System.Delegate.Remove(evSyncTransformSchema, value);
      }
    }
    public event SyncTransformEventHandler SyncTransformRow {
      add {
        evSyncTransformRow = (SyncTransformEventHandler)System.Delegate.Combine(evSyncTransformRow, value);
      }
      remove {
        evSyncTransformRow = (SyncTransformEventHandler)System.Delegate.Remove(evSyncTransformRow, value);
      }
    }

    [Category("JSON")]
    [Browsable(false)]
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      // A non-empty stored key wins; only when rtk is null or empty is a key fetched from
      // LicenseValidator and cached in rtk.
      get {
        if(rtk != null && rtk.Length > 0)
          return rtk;

        try {
          int x = 0;
          // x receives a count from the call that is never read afterward.
          rtk = LicenseValidator.GetActivationKey(17, typeof(JSONConnection), ref x);
        } catch(Exception) {
          // Failed to retrieve runtime key.
        }
        // Never returns null: if the fetch failed or produced null, callers get an empty string.
        return rtk == null ? "" : rtk;
      }

      // Null or empty assignments are ignored and leave any stored key in place.
      set {
        if(value != null && value.Length > 0) {
          rtk = value;
        }

        // "-" works as a reset marker: the branch above first stores it, and this branch then
        // clears rtk to null, so the next get fetches a key again.
        if("-".Equals(value)) {
          rtk = null;
        }
      }
    }

    public bool CheckRuntimeLicense {
      get {
        // Only a result of exactly 0 from CheckActivation counts as valid; every other code
        // returns false. The check uses the raw rtk field, which may be null.
        if(LicenseValidator.CheckActivation(17, rtk) == 0) {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Returns the parsed settings for ConnectionStr. On the first call a builder cached in the
    /// connection pool entry for the same string is reused when present; after that each call
    /// builds a new builder from ConnectionStr and stores it in connString.
    /// </summary>
    internal override System.Data.Common.DbConnectionStringBuilder ConnString {
      get {
        if(connString == null) {
          // The pool is keyed by the exact connection string text, so two strings differing only
          // in spacing or order give different lookups.
          ConnectionSettingsEntry cConn = ConnectionPoolManager.Instance().Get(ConnectionStr);

          if(cConn == null || cConn.ConnString == null) {
            connString = new JSONConnectionStringBuilder(ConnectionStr);
          }
          else {
            connString = (JSONConnectionStringBuilder)cConn.ConnString;
          }
        } else {
          connString = new JSONConnectionStringBuilder(ConnectionStr);
        }
        return connString;
      }
    }

    public override String ConnectionString {
      get {
        // The value read back is the builder's rendering of the string, so it can differ in form
        // from the exact text that was assigned.
        JSONConnectionStringBuilder conn = (JSONConnectionStringBuilder)ConnString;
        return conn.ConnectionString;
      }
      set {
        // Assignment goes through AssertClosed first; only ConnectionStr changes, and ConnString
        // rebuilds from it on its next read.
        AssertClosed();
        ConnectionStr = value;
      }
    }

    internal override ProviderConnection DataConnection {
      get {
        // Lazily creates the session on first use, so properties such as ConnectionTimeout and
        // Database can trigger Initialize even on a connection that was never opened.
        if(dataConnectionObject == null)
          Initialize();
        return dataConnectionObject;
      }
    }

    public override int ConnectionTimeout {
      get {
        return DataConnection.GetConnectionTimeout();
      }
    }

    public override String Database {
      get {
        return DataConnection.GetCatalogName();
      }
    }

    public override String DataSource {
      get {
        return ProductInfo.PublicLocation;
      }
    }

    protected override System.Data.Common.DbProviderFactory DbProviderFactory {
      get {
        return ProviderFactory;
      }
    }

    public JSONProviderFactory ProviderFactory {
      get {
        return JSONProviderFactory.Instance;
      }
    }

    public override String ServerVersion {
      get {
        return "22.0.8257.0";
      }
    }

    public override ConnectionState State {
      get {
        // Open only when a session exists and reports itself connected; a connection that has
        // never created its session reads as Closed.
        return dataConnectionObject != null && dataConnectionObject.isConnected() ? ConnectionState.Open : ConnectionState.Closed;
      }
    }

    protected override System.Data.Common.DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel) {
      return BeginTransaction(isolationLevel);
    }

    public static void RegisterFunction(global::EvdeFen.Sql.IFunction function) {
      FunctionRegistry.Register(function);
    }

    public JSONTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel){
      try{
        // Opens implicitly, so calling BeginTransaction on a closed connection performs the full
        // Open path, license check included.
        if (State != ConnectionState.Open) {
          Open();
        }
        // Only when the session reports SupportTransaction (defaulting to false if absent) are the
        // isolation level set and a transaction started; the level is passed as its integer enum
        // value.
        if(dataConnectionObject.GetBoolOption(global::EvdeFen.Sql.DbOptions.SupportTransaction, false)) {
          dataConnectionObject.SetTransactionIsolationLevel((int)isolationLevel);
          dataConnectionObject.StartTransaction();
         
          _transaction = new JSONTransaction(this, isolationLevel);
        } else {
          // When transactions are unsupported, a transaction object is still returned but nothing
          // is started on the session and the requested isolation level is not passed to it.
          _transaction = new JSONTransaction(this);
        }
      }catch(Exception ex){
        throw ExceptionTranslator.Translate(ex);
      }
      // Every exception from the open or start steps has already been passed through
      // ExceptionTranslator, so callers see the translated type.
      return _transaction;
    }

    public override void EnlistTransaction(Transaction transaction) {
    }

    public override void ChangeDatabase(String databaseName) {
    }

    public override void Close() {
      try{
        // The pending transaction is disposed before the session closes, so its cleanup still runs
        // against the open session.
        if(_transaction != null) {
          _transaction.Dispose();
          _transaction = null;
        }

        // State is captured before and compared after base.Close; closing an already closed
        // connection gives Closed to Closed and raises no StateChange event.
        ConnectionState currentState = State;
        base.Close();
        if (currentState != State)
        {
          OnStateChange(new StateChangeEventArgs(currentState, State));
        }
      }catch(Exception ex){
        throw ExceptionTranslator.Translate(ex);
      }
    }
    protected override DbCommand CreateDbCommand() {
      // Commands start with empty text and are bound to this connection; the typed CreateCommand
      // below builds the same object.
      return new JSONCommand("", this);
    }
    public JSONCommand CreateCommand() {
      return new JSONCommand("", this);
    }

    public override void Open() {
      // Reopening an open connection is a no-op and raises no event.
      if (State == ConnectionState.Open) {
        return;
      }

      try {
        // Properties are copied from the builder only when no pool entry exists for this exact
        // string; with a pooled entry the copy is skipped here.
        ConnectionSettingsEntry cConn = ConnectionPoolManager.Instance().Get(ConnectionStr);
        if(cConn == null) {
          InitializeProperties();
        }

        ConnectionState currentState = State;
        // As in Close, StateChange fires only if base.Open actually moved the state, for example
        // Closed to Open.
        base.Open();

        if(currentState != State ) {
          OnStateChange(new StateChangeEventArgs(currentState, State));
        }
      }catch(ArgumentException) {
        throw;
      }catch(System.Data.Common.DbException) {
        throw;
      }catch(Exception ex){
        throw ExceptionTranslator.Translate(ex);
      }
    }

    internal override void Initialize() {
      // Properties must be in Connection_Props before the session is built, because LoadProperties
      // reads them once; later changes reach a live session only through SetConnectionProperty's
      // "_modify_" route.
      InitializeProperties();
      // Each call replaces dataConnectionObject with a fresh session, discarding any earlier one.
      dataConnectionObject = new SessionConnection(ProductInfo.ProviderType);
      dataConnectionObject.LoadProperties(Connection_Props);
    }

    internal void ValidateLicense() {
      // Needs connString and dataConnectionObject to be set already, since both are read below
      // without null checks.
      if (rtk_pass) {
        return;
      }
      // Key sources in priority order: an rtk already held, then the connection string's RTK
      // value, then the session's "rtk" property.
      if (!String.IsNullOrEmpty(connString.RTK) && String.IsNullOrEmpty(rtk)) {
        rtk = connString.RTK;
      }

      if (String.IsNullOrEmpty(rtk)) {
        rtk = dataConnectionObject.GetConnectionProperty("rtk");
      }

      // A valid OEMKey passes the license even when no rtk was found; an invalid one is only
      // logged, and the activation check below still runs.
      String oemKey = dataConnectionObject.GetConnectionProperty("OEMKey");
      if (!PlatformFilter.IsNullOrEmpty(oemKey)) {
        if(LicenseValidator.IsValidOEMKey(oemKey)) {
          rtk_pass = true;

          // Keys starting with "DataSync_" (case-sensitive flag false) cap MaxRows with the
          // TrialVersionRowsLimit property, using the current MaxRows as the default when that
          // property is absent.
          if (PlatformFilter.StartsWith(oemKey, "DataSync_", false)) {
            dataConnectionObject.MaxRows = dataConnectionObject.GetPropertyInt32("TrialVersionRowsLimit", dataConnectionObject.MaxRows);
          }
        } else {
          // Logging is attempted only when a log file is configured, and a failure to write the
          // log is swallowed so it cannot mask the license outcome.
          String logfile = dataConnectionObject.GetConnectionProperty("logfile");
          if(!PlatformFilter.IsNullOrEmpty(logfile)) {
            try {
              LogWriterFactory.GetLogger(logfile).Log(0,"Error validating license: " + System.Environment.StackTrace);
            } catch (Exception) {
            }
          }
        }
      }

      // Final gate: if neither the constructor nor the OEM key passed, activation must succeed for
      // the connection to continue; success sets rtk_pass so later calls return early.
      if (!rtk_pass) {
        try {
          LicenseValidator.ValidateActivation(17, typeof(JSONConnection), rtk, ref daysLeft);
          rtk_pass = true;
        } catch (Exception e) {
          String logfile = dataConnectionObject.GetConnectionProperty("logfile");
          if(!PlatformFilter.IsNullOrEmpty(logfile)) {
            try {
              LogWriterFactory.GetLogger(logfile).Log(0,"Error validating license: " + e.Message);
            } catch (Exception) {
            }
          }
          // The original exception is rethrown after logging its message, so the caller sees the
          // activation failure itself.
          throw;
        }
      }
    }

    public Hashtable GetLastResult() {
      return GetResultTable();
    }

    public void TestConnection() {
      TestConnectionInternal();
    }

    public void SetConnectionProperty(String name, Object value) {
      // Always recorded in Connection_Props under the capitalized name; because
      // InitializeProperties never overwrites an existing key, a value set before Open beats the
      // value from the connection string.
      Connection_Props.put(PlatformFilter.Capitalize(name), value);
      // Only names beginning with "_modify_" (checked case-sensitively on the name as passed) also
      // reach an existing session; the value is stringified with String.Concat, so null becomes an
      // empty string.
      if (dataConnectionObject != null && name.StartsWith("_modify_")) {
        dataConnectionObject.SetConnectionProperty(PlatformFilter.Capitalize(name), String.Concat(value));
      }
    }

    public String Config(String config){
      // The config text is parsed into a ConfigParser first, and ConfigInternal computes the
      // returned string from it.
      ConfigParser set = new ConfigParser(config);
      string result = ConfigInternal(set);
      return result;
    }

    public static void ClearPool(JSONConnection connection) {
      if (connection != null) {
        // Clears the pool keyed by this connection's raw ConnectionStr; a null connection is
        // ignored.
        ConnectionPoolManager.Instance().ClearPool(connection.ConnectionStr);
      }
    }
    public static void ClearAllPools() {
      ConnectionPoolManager.Instance().ClearAll();
    }

    public Object Clone() {
      // The copy gets the builder's rendering of the connection string and the current rtk, so it
      // runs its own constructor license checks; with a null rtk that means the LicenseManager
      // route.
      return new JSONConnection(ConnectionString, this.rtk);
    }

    public void SetSchemaDefinition(ISchemaDefinition schemaDefinition) {
      // Uses dataConnectionObject directly and does not call Initialize, so the session must
      // already exist. Null clears any definition; otherwise the definition is wrapped in an
      // adapter before being handed to the session.
      if (schemaDefinition == null) {
        dataConnectionObject.SetSchemaDefinition(null);
      } else {
        dataConnectionObject.SetSchemaDefinition(new SchemaAdapter(schemaDefinition));
      }
    }

    public void SetSchemaDefinition(Object schemaDefinition) {
      if (schemaDefinition == null) {
        dataConnectionObject.SetSchemaDefinition(null);
      } else {
        dataConnectionObject.SetSchemaDefinition(new ObjectSchemaDefinitionAdapter(schemaDefinition));
      }
    }

    public void SetCustomLogger(Object customLogger) {
      // Only keeps the reference in customLoggerRef; no session call is made here.
      customLoggerRef = customLogger;
    }

    public List<global::EvdeFen.Sql.SQLWarning> GetWarnings() {
      List<global::EvdeFen.Sql.SQLWarning> results = null;
      return results;
    }

    public void ClearWarnings() {
    }
    
    public static void SetTokenStoreFactory(object factory) {
      // Static setting that applies through ProviderConnection for every connection; null is
      // rejected before the factory is wrapped.
      if (factory == null) {
        throw new ArgumentNullException("Cannot assign null token store factory on connection");
      }
      ProviderConnection.SetTokenStoreFactory(new TokenStoreWrapper(factory));
    }

    private void InitializeProperties() {
      // Reading ConnString here also sets connString, which ValidateLicense later relies on.
      JSONConnectionStringBuilder conn = (JSONConnectionStringBuilder)ConnString;
      // Each known setting is copied only when its capitalized key is absent, so values put
      // earlier (by SetConnectionProperty or a previous call) are kept; e.g. Timeout=30 in the
      // string but SetConnectionProperty("Timeout", 60) beforehand leaves 60.
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AccessKey")))
        Connection_Props.put(PlatformFilter.Capitalize("AccessKey"), conn.AccessKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ApiKey")))
        Connection_Props.put(PlatformFilter.Capitalize("ApiKey"), conn.ApiKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AuthKey")))
        Connection_Props.put(PlatformFilter.Capitalize("AuthKey"), conn.AuthKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AuthScheme")))
        Connection_Props.put(PlatformFilter.Capitalize("AuthScheme"), conn.AuthScheme);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AuthToken")))
        Connection_Props.put(PlatformFilter.Capitalize("AuthToken"), conn.AuthToken);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AutoCache")))
        Connection_Props.put(PlatformFilter.Capitalize("AutoCache"), conn.AutoCache);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSAccessKey")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSAccessKey"), conn.AWSAccessKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSCredentialsFile")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSCredentialsFile"), conn.AWSCredentialsFile);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSCredentialsFileProfile")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSCredentialsFileProfile"), conn.AWSCredentialsFileProfile);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSPrincipalARN")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSPrincipalARN"), conn.AWSPrincipalARN);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSRegion")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSRegion"), conn.AWSRegion);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSRoleARN")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSRoleARN"), conn.AWSRoleARN);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSSecretKey")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSSecretKey"), conn.AWSSecretKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AWSSessionToken")))
        Connection_Props.put(PlatformFilter.Capitalize("AWSSessionToken"), conn.AWSSessionToken);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AzureAccessKey")))
        Connection_Props.put(PlatformFilter.Capitalize("AzureAccessKey"), conn.AzureAccessKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AzureEnvironment")))
        Connection_Props.put(PlatformFilter.Capitalize("AzureEnvironment"), conn.AzureEnvironment);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AzureSharedAccessSignature")))
        Connection_Props.put(PlatformFilter.Capitalize("AzureSharedAccessSignature"), conn.AzureSharedAccessSignature);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AzureStorageAccount")))
        Connection_Props.put(PlatformFilter.Capitalize("AzureStorageAccount"), conn.AzureStorageAccount);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("AzureTenant")))
        Connection_Props.put(PlatformFilter.Capitalize("AzureTenant"), conn.AzureTenant);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("BackwardsCompatibilityMode")))
        Connection_Props.put(PlatformFilter.Capitalize("BackwardsCompatibilityMode"), conn.BackwardsCompatibilityMode);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("BrowsableSchemas")))
        Connection_Props.put(PlatformFilter.Capitalize("BrowsableSchemas"), conn.BrowsableSchemas);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CacheConnection")))
        Connection_Props.put(PlatformFilter.Capitalize("CacheConnection"), conn.CacheConnection);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CacheLocation")))
        Connection_Props.put(PlatformFilter.Capitalize("CacheLocation"), conn.CacheLocation);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CacheMetadata")))
        Connection_Props.put(PlatformFilter.Capitalize("CacheMetadata"), conn.CacheMetadata);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CacheProvider")))
        Connection_Props.put(PlatformFilter.Capitalize("CacheProvider"), conn.CacheProvider);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CacheTolerance")))
        Connection_Props.put(PlatformFilter.Capitalize("CacheTolerance"), conn.CacheTolerance);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CallbackURL")))
        Connection_Props.put(PlatformFilter.Capitalize("CallbackURL"), conn.CallbackURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Charset")))
        Connection_Props.put(PlatformFilter.Capitalize("Charset"), conn.Charset);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ConnectionLifeTime")))
        Connection_Props.put(PlatformFilter.Capitalize("ConnectionLifeTime"), conn.ConnectionLifeTime);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ConnectionType")))
        Connection_Props.put(PlatformFilter.Capitalize("ConnectionType"), conn.ConnectionType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Culture")))
        Connection_Props.put(PlatformFilter.Capitalize("Culture"), conn.Culture);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CustomHeaders")))
        Connection_Props.put(PlatformFilter.Capitalize("CustomHeaders"), conn.CustomHeaders);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("CustomUrlParams")))
        Connection_Props.put(PlatformFilter.Capitalize("CustomUrlParams"), conn.CustomUrlParams);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("DataModel")))
        Connection_Props.put(PlatformFilter.Capitalize("DataModel"), conn.DataModel);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ExcludeFiles")))
        Connection_Props.put(PlatformFilter.Capitalize("ExcludeFiles"), conn.ExcludeFiles);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FirewallPassword")))
        Connection_Props.put(PlatformFilter.Capitalize("FirewallPassword"), conn.FirewallPassword);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FirewallPort")))
        Connection_Props.put(PlatformFilter.Capitalize("FirewallPort"), conn.FirewallPort);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FirewallServer")))
        Connection_Props.put(PlatformFilter.Capitalize("FirewallServer"), conn.FirewallServer);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FirewallType")))
        Connection_Props.put(PlatformFilter.Capitalize("FirewallType"), conn.FirewallType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FirewallUser")))
        Connection_Props.put(PlatformFilter.Capitalize("FirewallUser"), conn.FirewallUser);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FlattenArrays")))
        Connection_Props.put(PlatformFilter.Capitalize("FlattenArrays"), conn.FlattenArrays);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FlattenObjects")))
        Connection_Props.put(PlatformFilter.Capitalize("FlattenObjects"), conn.FlattenObjects);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("FlattenRowLimit")))
        Connection_Props.put(PlatformFilter.Capitalize("FlattenRowLimit"), conn.FlattenRowLimit);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("GenerateSchemaFiles")))
        Connection_Props.put(PlatformFilter.Capitalize("GenerateSchemaFiles"), conn.GenerateSchemaFiles);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("IncludeDropboxTeamResources")))
        Connection_Props.put(PlatformFilter.Capitalize("IncludeDropboxTeamResources"), conn.IncludeDropboxTeamResources);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("IncludeFiles")))
        Connection_Props.put(PlatformFilter.Capitalize("IncludeFiles"), conn.IncludeFiles);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("InitiateOAuth")))
        Connection_Props.put(PlatformFilter.Capitalize("InitiateOAuth"), conn.InitiateOAuth);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("JSONFormat")))
        Connection_Props.put(PlatformFilter.Capitalize("JSONFormat"), conn.JSONFormat);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("JSONPath")))
        Connection_Props.put(PlatformFilter.Capitalize("JSONPath"), conn.JSONPath);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosKDC")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosKDC"), conn.KerberosKDC);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosKeytabFile")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosKeytabFile"), conn.KerberosKeytabFile);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosRealm")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosRealm"), conn.KerberosRealm);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosServiceKDC")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosServiceKDC"), conn.KerberosServiceKDC);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosServiceRealm")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosServiceRealm"), conn.KerberosServiceRealm);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosSPN")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosSPN"), conn.KerberosSPN);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("KerberosTicketCache")))
        Connection_Props.put(PlatformFilter.Capitalize("KerberosTicketCache"), conn.KerberosTicketCache);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Location")))
        Connection_Props.put(PlatformFilter.Capitalize("Location"), conn.Location);
      // The "logfile" property that ValidateLicense and the constructor read for error logging
      // comes from this entry unless set beforehand.
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Logfile")))
        Connection_Props.put(PlatformFilter.Capitalize("Logfile"), conn.Logfile);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("LogModules")))
        Connection_Props.put(PlatformFilter.Capitalize("LogModules"), conn.LogModules);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("MaxLogFileCount")))
        Connection_Props.put(PlatformFilter.Capitalize("MaxLogFileCount"), conn.MaxLogFileCount);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("MaxLogFileSize")))
        Connection_Props.put(PlatformFilter.Capitalize("MaxLogFileSize"), conn.MaxLogFileSize);
      // MaxRows copied here can later be overridden by ValidateLicense for "DataSync_" OEM keys.
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("MaxRows")))
        Connection_Props.put(PlatformFilter.Capitalize("MaxRows"), conn.MaxRows);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("MetadataDiscoveryURI")))
        Connection_Props.put(PlatformFilter.Capitalize("MetadataDiscoveryURI"), conn.MetadataDiscoveryURI);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("MFASerialNumber")))
        Connection_Props.put(PlatformFilter.Capitalize("MFASerialNumber"), conn.MFASerialNumber);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("MFAToken")))
        Connection_Props.put(PlatformFilter.Capitalize("MFAToken"), conn.MFAToken);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthAccessToken")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthAccessToken"), conn.OAuthAccessToken);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthAccessTokenSecret")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthAccessTokenSecret"), conn.OAuthAccessTokenSecret);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthAccessTokenURL")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthAccessTokenURL"), conn.OAuthAccessTokenURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthAuthorizationURL")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthAuthorizationURL"), conn.OAuthAuthorizationURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthClientId")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthClientId"), conn.OAuthClientId);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthClientSecret")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthClientSecret"), conn.OAuthClientSecret);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthExpiresIn")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthExpiresIn"), conn.OAuthExpiresIn);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthGrantType")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthGrantType"), conn.OAuthGrantType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthIncludeCallbackURL")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthIncludeCallbackURL"), conn.OAuthIncludeCallbackURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTAudience")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTAudience"), conn.OAuthJWTAudience);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTCert")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTCert"), conn.OAuthJWTCert);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTCertPassword")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTCertPassword"), conn.OAuthJWTCertPassword);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTCertSubject")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTCertSubject"), conn.OAuthJWTCertSubject);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTCertType")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTCertType"), conn.OAuthJWTCertType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTIssuer")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTIssuer"), conn.OAuthJWTIssuer);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTSubject")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTSubject"), conn.OAuthJWTSubject);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthJWTValidityTime")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthJWTValidityTime"), conn.OAuthJWTValidityTime);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthParams")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthParams"), conn.OAuthParams);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthPasswordGrantMode")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthPasswordGrantMode"), conn.OAuthPasswordGrantMode);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthRefreshToken")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthRefreshToken"), conn.OAuthRefreshToken);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthRefreshTokenURL")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthRefreshTokenURL"), conn.OAuthRefreshTokenURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthRequestTokenURL")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthRequestTokenURL"), conn.OAuthRequestTokenURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthSettingsLocation")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthSettingsLocation"), conn.OAuthSettingsLocation);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthTokenTimestamp")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthTokenTimestamp"), conn.OAuthTokenTimestamp);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthVerifier")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthVerifier"), conn.OAuthVerifier);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OAuthVersion")))
        Connection_Props.put(PlatformFilter.Capitalize("OAuthVersion"), conn.OAuthVersion);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Offline")))
        Connection_Props.put(PlatformFilter.Capitalize("Offline"), conn.Offline);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("OracleNamespace")))
        Connection_Props.put(PlatformFilter.Capitalize("OracleNamespace"), conn.OracleNamespace);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Other")))
        Connection_Props.put(PlatformFilter.Capitalize("Other"), conn.Other);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Pagesize")))
        Connection_Props.put(PlatformFilter.Capitalize("Pagesize"), conn.Pagesize);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Password")))
        Connection_Props.put(PlatformFilter.Capitalize("Password"), conn.Password);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("PathSeparator")))
        Connection_Props.put(PlatformFilter.Capitalize("PathSeparator"), conn.PathSeparator);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("PoolIdleTimeout")))
        Connection_Props.put(PlatformFilter.Capitalize("PoolIdleTimeout"), conn.PoolIdleTimeout);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("PoolMaxSize")))
        Connection_Props.put(PlatformFilter.Capitalize("PoolMaxSize"), conn.PoolMaxSize);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("PoolMinSize")))
        Connection_Props.put(PlatformFilter.Capitalize("PoolMinSize"), conn.PoolMinSize);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("PoolWaitTime")))
        Connection_Props.put(PlatformFilter.Capitalize("PoolWaitTime"), conn.PoolWaitTime);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProjectId")))
        Connection_Props.put(PlatformFilter.Capitalize("ProjectId"), conn.ProjectId);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyAuthScheme")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyAuthScheme"), conn.ProxyAuthScheme);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyAutoDetect")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyAutoDetect"), conn.ProxyAutoDetect);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyExceptions")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyExceptions"), conn.ProxyExceptions);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyPassword")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyPassword"), conn.ProxyPassword);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyPort")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyPort"), conn.ProxyPort);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyServer")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyServer"), conn.ProxyServer);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxySSLType")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxySSLType"), conn.ProxySSLType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("ProxyUser")))
        Connection_Props.put(PlatformFilter.Capitalize("ProxyUser"), conn.ProxyUser);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("PseudoColumns")))
        Connection_Props.put(PlatformFilter.Capitalize("PseudoColumns"), conn.PseudoColumns);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("QualifyColumns")))
        Connection_Props.put(PlatformFilter.Capitalize("QualifyColumns"), conn.QualifyColumns);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Readonly")))
        Connection_Props.put(PlatformFilter.Capitalize("Readonly"), conn.Readonly);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Region")))
        Connection_Props.put(PlatformFilter.Capitalize("Region"), conn.Region);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("RowScanDepth")))
        Connection_Props.put(PlatformFilter.Capitalize("RowScanDepth"), conn.RowScanDepth);
      // The RTK value stored here becomes the session's "rtk" property, which is ValidateLicense's
      // last fallback source for the key.
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("RTK")))
        Connection_Props.put(PlatformFilter.Capitalize("RTK"), conn.RTK);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Scope")))
        Connection_Props.put(PlatformFilter.Capitalize("Scope"), conn.Scope);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SecretKey")))
        Connection_Props.put(PlatformFilter.Capitalize("SecretKey"), conn.SecretKey);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SharePointEdition")))
        Connection_Props.put(PlatformFilter.Capitalize("SharePointEdition"), conn.SharePointEdition);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SimpleUploadLimit")))
        Connection_Props.put(PlatformFilter.Capitalize("SimpleUploadLimit"), conn.SimpleUploadLimit);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSHAuthMode")))
        Connection_Props.put(PlatformFilter.Capitalize("SSHAuthMode"), conn.SSHAuthMode);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSHClientCert")))
        Connection_Props.put(PlatformFilter.Capitalize("SSHClientCert"), conn.SSHClientCert);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSHClientCertPassword")))
        Connection_Props.put(PlatformFilter.Capitalize("SSHClientCertPassword"), conn.SSHClientCertPassword);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSHClientCertType")))
        Connection_Props.put(PlatformFilter.Capitalize("SSHClientCertType"), conn.SSHClientCertType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSHPassword")))
        Connection_Props.put(PlatformFilter.Capitalize("SSHPassword"), conn.SSHPassword);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSHUser")))
        Connection_Props.put(PlatformFilter.Capitalize("SSHUser"), conn.SSHUser);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSLClientCert")))
        Connection_Props.put(PlatformFilter.Capitalize("SSLClientCert"), conn.SSLClientCert);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSLClientCertPassword")))
        Connection_Props.put(PlatformFilter.Capitalize("SSLClientCertPassword"), conn.SSLClientCertPassword);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSLClientCertSubject")))
        Connection_Props.put(PlatformFilter.Capitalize("SSLClientCertSubject"), conn.SSLClientCertSubject);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSLClientCertType")))
        Connection_Props.put(PlatformFilter.Capitalize("SSLClientCertType"), conn.SSLClientCertType);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSLMode")))
        Connection_Props.put(PlatformFilter.Capitalize("SSLMode"), conn.SSLMode);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSLServerCert")))
        Connection_Props.put(PlatformFilter.Capitalize("SSLServerCert"), conn.SSLServerCert);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSOLoginURL")))
        Connection_Props.put(PlatformFilter.Capitalize("SSOLoginURL"), conn.SSOLoginURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("SSOProperties")))
        Connection_Props.put(PlatformFilter.Capitalize("SSOProperties"), conn.SSOProperties);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("StorageBaseURL")))
        Connection_Props.put(PlatformFilter.Capitalize("StorageBaseURL"), conn.StorageBaseURL);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Tables")))
        Connection_Props.put(PlatformFilter.Capitalize("Tables"), conn.Tables);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Timeout")))
        Connection_Props.put(PlatformFilter.Capitalize("Timeout"), conn.Timeout);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("TypeDetectionScheme")))
        Connection_Props.put(PlatformFilter.Capitalize("TypeDetectionScheme"), conn.TypeDetectionScheme);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("URI")))
        Connection_Props.put(PlatformFilter.Capitalize("URI"), conn.URI);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("URISeparator")))
        Connection_Props.put(PlatformFilter.Capitalize("URISeparator"), conn.URISeparator);
      // Copying stops short of pool handling; whether pooling is used is decided by the session
      // from this value.
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("UseConnectionPooling")))
        Connection_Props.put(PlatformFilter.Capitalize("UseConnectionPooling"), conn.UseConnectionPooling);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("User")))
        Connection_Props.put(PlatformFilter.Capitalize("User"), conn.User);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("UseVirtualHosting")))
        Connection_Props.put(PlatformFilter.Capitalize("UseVirtualHosting"), conn.UseVirtualHosting);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Verbosity")))
        Connection_Props.put(PlatformFilter.Capitalize("Verbosity"), conn.Verbosity);
      if(!Connection_Props.ContainsKey(PlatformFilter.Capitalize("Views")))
        Connection_Props.put(PlatformFilter.Capitalize("Views"), conn.Views);

      // Additional/Undocumented:
      foreach (KeyValuePair<string, string> kvp in conn.UndocumentedProperties) {
        // Undocumented entries are put unconditionally after the documented ones, so they
        // overwrite any existing key of the same capitalized name, including values set through
        // SetConnectionProperty.
        Connection_Props.put(PlatformFilter.Capitalize(kvp.Key), kvp.Value);
      }

    }
  }
}
