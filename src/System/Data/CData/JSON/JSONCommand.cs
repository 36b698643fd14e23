/*
 * Implements an ADO.NET command for the JSON provider. It holds the command text, type, timeout,
 * transaction and parameters, and runs them through a provider statement (_adoStatement) that is
 * created on first use. Every execution first calls VerifyConnectionPresentAndOpen, which builds
 * or rebuilds that statement and opens or initializes the connection. It then calls
 * DeriveParameters, which turns the ADO.NET parameters into a reused QueryParameterCollection
 * before the statement executes. Output parameter values are copied back from stored-procedure
 * results by OnSPOutputResultFetched. The asynchronous Begin/End pairs share one pending-request
 * flag guarded by SyncObject.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;

using System.Data;
using System.Data.Common;

using System.Drawing;
using System.Drawing.Design;


using EvdeFen.Sql;
using App.Licensing;

namespace System.Data.CData.JSON {
  [DesignerAttribute("System.Data.CData.JSON.JSONCommandDesigner, System.Data.CData.JSON.Designer, Version=22.0.0.40, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
	public class JSONCommand : ProviderCommandBase, IDbCommand, IDisposable, ICloneable {
		#region 'private properties'
		private JSONConnection _connection;
		/// <summary>
		/// Provider statement shared by Prepare, execution, Cancel and the timeout setter; it is
		/// created on first use and replaced whenever the command text no longer matches its parsed
		/// query.
		/// </summary>
		private CommandBase _adoStatement;
		/// <summary>
		/// Delegates kept between each Begin call and its End call, because EndInvoke must run on
		/// the same delegate instance that started the work.
		/// </summary>
		private NonQueryEventHandler _nonQueryEvent;
		private ReaderQueryEventHandler _readerQueryEvent;

    private Dictionary<String, global::EvdeFen.Sql.SqlParser> _sqlParsers;
		#endregion

		#region 'construstors'
    public JSONCommand()  : this(null, null) {}
    public JSONCommand(string commandText)  : this(commandText, null) {}
    /// <summary>
    /// Copy constructor used by ICloneable.Clone. It copies the settings and clones each parameter,
    /// so the copy and the source never share parameter objects; the statement and the parser cache
    /// are not copied, so the copy builds its own.
    /// </summary>
    public JSONCommand(JSONCommand cmd) : this(cmd.CommandText, cmd.Connection) {
      this.CommandTimeout = cmd.CommandTimeout;
      this.CommandType    = cmd.CommandType;
      this.DesignTimeVisible = cmd.DesignTimeVisible;
      this.Transaction = cmd.Transaction;
      this.UpdatedRowSource = cmd.UpdatedRowSource;

      foreach(JSONParameter param in cmd.Parameters) {
        this.Parameters.Add(param.Clone());
      }
    }
    public JSONCommand( string commandText, JSONConnection connection) : this(commandText, connection, null) {}

    internal UpdateRowSource updatedRowSource = UpdateRowSource.None;
    JSONTransaction transaction = null;
    private JSONParameterCollection parameters = new JSONParameterCollection();

    public JSONCommand( string commandText, JSONConnection connection, JSONTransaction transaction) {
      // Parser cache keys are compared ordinally and are case-sensitive.
      _sqlParsers = new Dictionary<String, global::EvdeFen.Sql.SqlParser>(StringComparer.Ordinal);
      this.Connection   = connection;
      this.CommandText  = commandText;
      this.Transaction  = transaction;
    }
		#endregion
		
    #region 'public properties'
    [EditorAttribute(typeof(AboutJSONConnectionTypeEditor), typeof(UITypeEditor))]
    [DescriptionAttribute("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    [DefaultValueAttribute("CData ADO.NET Provider for JSON 2022 - www.jsonprovider.example")]
    public string About { get { return @"CData ADO.NET Provider for JSON 2022 [Build 8257]"; } set {}}

    private bool _designTimeVisible = true;
    string _commandText = string.Empty;
    int _commandTimeout = 60;
    /// <summary>
    /// Stored as an int holding a CommandType value; 1 is CommandType.Text, so a new command
    /// defaults to text SQL.
    /// </summary>
    int _commandType    = 1;

		public override string CommandText { get { return this._commandText;} set { _commandText = value;}}
		protected override DbConnection DbConnection { get { return _connection;} set{ _connection = (JSONConnection) value;}}
		public JSONConnection Connection { get { return _connection;} set{ _connection = value;}}
    /// <summary>
    /// Changing the timeout also pushes it to an existing statement; a statement created later gets
    /// the stored value when it is built.
    /// </summary>
    public override int CommandTimeout {
      get { return _commandTimeout;}
      set {
        _commandTimeout = value;
        if (_adoStatement != null) {
          _adoStatement.SetCommandTimeout(_commandTimeout);
        }
      }
    }
    public override CommandType CommandType { get { return (CommandType) _commandType; } set { _commandType = (int) value; }}

    protected override DbParameterCollection DbParameterCollection { get { return this.Parameters; }}
    public JSONParameterCollection Parameters { get { return (JSONParameterCollection) this.parameters; } }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignOnly(true)]
    [DefaultValue(true)]
    public override bool DesignTimeVisible { get { return _designTimeVisible; } set { _designTimeVisible = value; }}

    protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (JSONTransaction) value;}}
    public JSONTransaction Transaction{ get { return transaction; } set { transaction = (JSONTransaction) value;}}
    public override UpdateRowSource UpdatedRowSource { get { return updatedRowSource; } set { updatedRowSource = value; }}
		#endregion

		#region DbCommand
    public override void Cancel() {
      if (_adoStatement != null) {
        _adoStatement.Cancel();
      }
    }
    protected override DbParameter CreateDbParameter() {
      return CreateParameter();
    }
    public JSONParameter CreateParameter() {
      return new JSONParameter();
    }
    public override int ExecuteNonQuery() {
      return ExecuteNonQuery(CommandBehavior.Default);
    }
    /// <summary>
    /// Runs as a single-row reader and returns column 0 of the first row, or null when the result
    /// has no rows; the reader is disposed before returning.
    /// </summary>
    public override Object ExecuteScalar() {
      VerifyConnectionPresentAndOpen();
      using (DbDataReader reader = ExecuteReader(CommandBehavior.SingleRow)){
        if (reader.Read()) {
          return reader.GetValue(0);
        }
      }
      return null;
	  }
    #endregion

		#region ICloneable interface methods
		object ICloneable.Clone() {
			return new JSONCommand(this);
		}
		#endregion

    #region 'public methods'
    public IAsyncResult BeginExecuteNonQuery() {
      return BeginExecuteNonQuery(CommandBehavior.Default, null, null);
    }
    public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, Object state) {
      return BeginExecuteNonQuery(CommandBehavior.Default, callback, state);
    }
    /// <summary>
    /// The shared pending flag is cleared before EndInvoke, so a new asynchronous call may start
    /// even if EndInvoke then throws.
    /// </summary>
    public int EndExecuteNonQuery(IAsyncResult asyncResult) {
      lock (SyncObject) {
        _pendingAsyncRequest = false;
      }
      return _nonQueryEvent.EndInvoke(asyncResult);
    }
    #endregion

    #region 'private methods'
    private delegate int NonQueryEventHandler(CommandBehavior behavior);

    /// <summary>
    /// One static fallback connection shared by all commands; VerifyConnectionPresentAndOpen builds
    /// statements against it when the real provider connection is missing or closed.
    /// </summary>
    private static SessionConnection DEFAULT_CONNECTION = new SessionConnection(ProductInfo.NativeJSON);
    
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
      return ExecuteDataReader(behavior);
    }

    /// <summary>
    /// Reached through DbCommand.ExecuteReader via ExecuteDbDataReader, so it is the single place
    /// where reader results are built.
    /// </summary>
    private JSONDataReader ExecuteDataReader(CommandBehavior behavior) {
      VerifyConnectionPresentAndOpen();
      JSONDataReader r = null;
      // The close handler is attached only for CommandBehavior.CloseConnection, so closing the
      // reader then cleans the statement and closes the connection; otherwise a null handler is
      // added, which leaves the event unchanged.
      EventHandler handler = (behavior & CommandBehavior.CloseConnection) != 0 ? OnDataReaderClosed: null;
      try {
        _adoStatement.SetCommandBehavior(SchemaInspector.ToBehaviorFlags(behavior));
        // The reader's result-set name comes from the parsed query's alias when a parser exists,
        // and otherwise falls back to ResultSetName.Default.
        string resultSetName = _adoStatement.GetSqlParser() == null ? ResultSetName.Default : _adoStatement.GetSqlParser().GetAlias();
        r = new JSONDataReader(_adoStatement.Execute(DeriveParameters()), resultSetName, SchemaInspector.ToBehaviorFlags(behavior));
        // For procedures the reader is given an output offset of 1 before any rows are read.
        if (_adoStatement.IsProcedure()) {
          r.SetSpOutputOffset(1);
        }
        r.SetSpOutputResultFetchedHandler(OnSPOutputResultFetched);
        r.Closed += handler;
        r.setLogger(Connection.GetProviderConnection().getLogger());
        r.Init();
        return r;
      } catch (Exception e) {
        // Errors that already wrap a DbException are rethrown unchanged; any other failure is
        // wrapped in a processing error with code 500 that carries the original message.
        if (e.InnerException is DbException) throw;
        throw ExceptionTranslator.ProcessingError( 500, MessageFormatter.Format("Could not execute the specified command: {0}", new object[] { e.Message }), e);
      }
    }

    private int ExecuteNonQuery(CommandBehavior behavior) {
      VerifyConnectionPresentAndOpen();
      IResultSet rs = null;
      try {
        _adoStatement.SetCommandBehavior(SchemaInspector.ToBehaviorFlags(behavior));
        rs = _adoStatement.Execute(DeriveParameters());
        if (rs != null) {
          // The affected-row count is read before the result sets are walked, so advancing with
          // NextResult does not change the value returned.
          int rowsAffected = rs.GetRowsAffected();

          if (rs is IMultipleResultSet) {
            IMultipleResultSet mrs = (IMultipleResultSet)rs;

            // Every result of a multiple result set is visited, and only the ones flagged as
            // stored-procedure results copy output values into the parameters.
            do {
              if (mrs.IsSPResult()) {
                OnSPOutputResultFetched(mrs, new EventArgs());
              }
            } while (mrs.NextResult());
          } else if (rs is ISPResultSet) {
            OnSPOutputResultFetched(rs, new EventArgs());
          }
          return rowsAffected;
        } else {
          return 0;
        }
      } catch (Exception e) {
        if (e.InnerException is DbException) throw;
        throw ExceptionTranslator.ProcessingError( 500, MessageFormatter.Format("Could not execute the specified command: {0}", new object[] { e.Message }), e);
      } finally {
        // The result set is always closed, even on failure; the statement is cleaned only when it
        // has no result metadata.
        if (rs != null) {
          rs.Close();
        }
        if (_adoStatement.GetResultMeta() == null) {
          _adoStatement.Clean();
        }
      }
    }

    private bool _pendingAsyncRequest = false;
    private Object SyncObject = new Object();
    /// <summary>
    /// Only one asynchronous operation may be pending per command, and the check and set happen
    /// under the lock; a second Begin call before End throws. Reader and non-query calls share this
    /// flag.
    /// </summary>
    private IAsyncResult BeginExecuteNonQuery(CommandBehavior behavior, AsyncCallback callback, Object state) {
      
      lock (SyncObject) {
        if (_pendingAsyncRequest) {
          throw ExceptionTranslator.Translate( 500, MessageFormatter.Format("The command execution cannot proceed due to a pending asynchronous operation already in progress.", new object[] { "" }));
        }
        _pendingAsyncRequest = true;
      }
      _nonQueryEvent = new NonQueryEventHandler(ExecuteNonQuery);
      
      return _nonQueryEvent.BeginInvoke(behavior, callback, state);
    }
      

      /// <summary>
      /// Any earlier reader that is still open is closed before the new one is created, so the
      /// command keeps at most one open reader in ActiveReader.
      /// </summary>
      new public JSONDataReader ExecuteReader() {
      if (ActiveReader != null && !ActiveReader.IsClosed) {
        ActiveReader.Close();
      }
      ActiveReader = base.ExecuteReader();
      return (JSONDataReader) ActiveReader;
    }


      new public JSONDataReader ExecuteReader(CommandBehavior behavior) {
      if (ActiveReader != null && !ActiveReader.IsClosed) {
        ActiveReader.Close();
      }
      ActiveReader = base.ExecuteReader(behavior);
      return (JSONDataReader) ActiveReader;
    }
    private delegate JSONDataReader ReaderQueryEventHandler(CommandBehavior behavior);
    public IAsyncResult BeginExecuteReader(CommandBehavior behavior) {
      return BeginExecuteReader(null, null, behavior);
    }
    public IAsyncResult BeginExecuteReader() {
      return BeginExecuteReader(null, null, CommandBehavior.Default);
    }
    public IAsyncResult BeginExecuteReader(AsyncCallback callback, Object state) {
      return BeginExecuteReader(callback, state, CommandBehavior.Default);
    }
    public IAsyncResult BeginExecuteReader(AsyncCallback callback, Object state, CommandBehavior behavior) {
      lock (SyncObject) {
        if (_pendingAsyncRequest) {
          throw ExceptionTranslator.Translate( 500, MessageFormatter.Format("The command execution cannot proceed due to a pending asynchronous operation already in progress.", new object[] { "" }));
        }
        _pendingAsyncRequest = true;
      }
      // The delegate binds to the public ExecuteReader overload, so asynchronous reads also close
      // the previous reader and record the new one in ActiveReader.
      _readerQueryEvent = new ReaderQueryEventHandler(ExecuteReader);
      return _readerQueryEvent.BeginInvoke(behavior, callback, state);
    }
    public JSONDataReader EndExecuteReader(IAsyncResult asyncResult) {
      lock (SyncObject) {
        _pendingAsyncRequest = false;
      }
      return _readerQueryEvent.EndInvoke(asyncResult);
    }
      
    /// <summary>
    /// Does nothing unless the connection exists and is Open. Otherwise it creates the statement,
    /// or recreates it when the text differs from the parsed original, and then prepares it. A null
    /// command text keeps the existing statement.
    /// </summary>
    public override void Prepare() {
      if (this.Connection == null || this.Connection.State != System.Data.ConnectionState.Open) {
        return;
      }
      if (_adoStatement == null) {
        _adoStatement = _connection.CreateStatement(_commandType, _commandText);
        _adoStatement.SetCommandTimeout(_commandTimeout);
      } else if(_commandText != null && !_commandText.Equals(_adoStatement.GetParsedQuery().GetOriginal())) {
        _adoStatement.Clean();
        _adoStatement = _connection.CreateStatement(_commandType, _commandText);
        _adoStatement.SetCommandTimeout(_commandTimeout);
      }
      _adoStatement.Prepare();
    }

    public void BuildParameters() {
    }

    /// <summary>
    /// Walks the chain of data-access objects through GetNext and gathers warnings from each one
    /// that supports them; it returns an empty list when there is no provider connection.
    /// </summary>
    public List<global::EvdeFen.Sql.SQLWarning> GetWarnings() {
      List<global::EvdeFen.Sql.SQLWarning> warnings = new List<global::EvdeFen.Sql.SQLWarning>();
      ProviderConnection sqlConn = Connection.GetProviderConnection();
      if (sqlConn != null) {
        IDataAccess dataAccess = sqlConn.getDataAccess();
        while(dataAccess != null) {
          if (dataAccess is IWarningsSupport) {
            List<global::EvdeFen.Sql.SQLWarning> dataAccessWarnings = ((IWarningsSupport)dataAccess).GetWarnings();
            if (dataAccessWarnings != null) {
              warnings.AddRange(dataAccessWarnings);
            }
          }
          dataAccess = dataAccess.GetNext();
        }
      }
      return warnings;
    }

    /// <summary>
    /// Walks the same data-access chain as GetWarnings and clears warnings on every object that
    /// supports them.
    /// </summary>
    public void ClearWarnings() {
      ProviderConnection sqlConn = Connection.GetProviderConnection();
      if (sqlConn != null) {
        IDataAccess dataAccess = sqlConn.getDataAccess();
        while(dataAccess != null) {
          if (dataAccess is IWarningsSupport) {
            ((IWarningsSupport)dataAccess).ClearWarnings();
          }
          dataAccess = dataAccess.GetNext();
        }
      }
    }

    /// <summary>
    /// Parsers are cached in _sqlParsers, so repeated text is parsed only once per command; the
    /// cache is dropped on Dispose.
    /// </summary>
    internal override global::EvdeFen.Sql.SqlParser GetSqlParser(string commandText) {
      String sql = commandText;
      global::EvdeFen.Sql.SqlParser parser;
      // Parsed SQL is cached per command text. The lookup is ordinal and case-sensitive,
      // so texts that differ only in letter case get separate parsers.
      if (_sqlParsers.TryGetValue(sql, out parser)) {
        return parser;
      }
      _sqlParsers.Add(sql, global::EvdeFen.Sql.SqlParser.Parse(commandText));
      return _sqlParsers[sql];
    }

    /// <summary>
    /// Rebuilds Parameters from metadata. An empty or null CommandText throws. Other command types
    /// leave the collection untouched, and any failure is passed through ExceptionTranslator.
    /// </summary>
    internal void FillDeriveParameters() {
      string commandText = this.CommandText;
      if (String.IsNullOrEmpty(commandText)) {
        throw ExceptionTranslator.Translate( 500, MessageFormatter.Format("{0} property has not been initialized", new object[] { "CommandText" }));
      }
      try {
        if (_commandType == (int)CommandType.StoredProcedure) {
          parameters.Clear();
          // For stored procedures, each parameter comes from a row of the procedure-parameters
          // schema for the procedure named by CommandText.
          DataTable t = Connection.GetSchema(SchemaCollections.PROCEDURE_PARAMETERS, new string[] { commandText});
          foreach(DataRow r in t.Rows) {
            string name = r["PARAMETER_NAME"] as String;
            DbType type = SchemaInspector.ToProviderNativeType(r["PROVIDER_TYPE"] as Type);
            JSONParameter p = new JSONParameter(name, type);
            string paramMode = r["PARAMETER_MODE"] as String;
            ParameterDirection direction = ParameterDirection.Input;
            // The mode is matched without regard to case: "out" becomes Output and "InOut" becomes
            // InputOutput. Any other mode, and a null mode, stays Input.
            if (paramMode != null) {
              StringComparison comparison = StringComparison.InvariantCultureIgnoreCase;
              if(paramMode.Equals("OUT", comparison)) {
                direction = ParameterDirection.Output;
              } else if (paramMode.Equals("INOUT", comparison)) {
                direction = ParameterDirection.InputOutput;
              }
            }
            p.Direction = direction;
            parameters.Add(p);
          }
        } else if (_commandType == (int) CommandType.Text) {
          // Prepare must run first so the statement holds a parsed query whose placeholders can be
          // collected.
          Prepare();
          parameters.Clear();
          if (_adoStatement != null
              && _adoStatement.GetParsedQuery() != null
              && _adoStatement.GetParsedQuery().GetStatement() != null) {
            global::EvdeFen.Sql.SqlStatement s = _adoStatement.GetParsedQuery().GetStatement();
            List<QueryParameter> parameterList = new List<QueryParameter>();
            SqlUtilities.CollectParameters(s, parameterList);
            foreach(QueryParameter qp in parameterList) {
              // Only the first occurrence of a placeholder name becomes a parameter; for example,
              // text using @a twice yields one parameter @a.
              if (!parameters.Contains(qp.GetName())) {
                JSONParameter p = new JSONParameter(qp.GetName(), qp.GetOriginalValue(), SchemaInspector.ToDbType(qp.GetDataType()));
                parameters.Add(p);
              }
            }
          }
        }
      } catch (Exception e) {
        throw ExceptionTranslator.Translate(e);
      }
    }

    private QueryParameterCollection _parameterCache = new QueryParameterCollection();

    /// <summary>
    /// Returns the same cached collection on every call, resized to the parameters in use and
    /// refilled in place, so results from an earlier call change when it runs again.
    /// </summary>
    internal override QueryParameterCollection DeriveParameters() {
      QueryParameterCollection result = this._parameterCache;
      // filter out unused parameters
      JSONParameterCollection parametersToUse = this.Parameters;
      // Only for prepared statements whose first parameter's raw name starts with "?", the
      // parameters are filtered and put in the order of the statement's parameter metadata.
      if (this._adoStatement is PreparedQueryExecutor && this.Parameters.Count > 0 && this.Parameters[0].GetRawName().StartsWith("?")) {
        PreparedStatement pStmt = ((PreparedQueryExecutor) this._adoStatement).GetPreparedStatement();
        int parameterMetaCount = pStmt.GetParameterMetadata().GetCount();
        int[] paramIndexes = new int[parameterMetaCount];
        for (int metaIndex = 0; metaIndex < parameterMetaCount; metaIndex++) {
          SpParameterInfo meta = ((IParameterMetaProvider<SpParameterInfo>) pStmt).GetParameterMeta(metaIndex);
          paramIndexes[metaIndex] = -1;
          for (int parameterIndex = 0; parameterIndex < this.Parameters.Count; parameterIndex++) {
            JSONParameter p = this.Parameters[parameterIndex];
            // The first parameter whose raw name, from offset 1, matches the metadata name wins.
            // For example, with three metadata entries where only entries 0 and 2 match,
            // paramIndexes is [i, -1, j], and parametersToUse gets two items in metadata order.
            if (PlatformFilter.RegionMatches(p.GetRawName(), 1, meta.GetParameterName(), 0)) {
              paramIndexes[metaIndex] = parameterIndex;
              break;
            }
          }
        }
        parametersToUse = new JSONParameterCollection();
        for (int metaIndex = 0; metaIndex < parameterMetaCount; metaIndex++) {
          if (paramIndexes[metaIndex] >= 0) {
            parametersToUse.Add(this.Parameters[paramIndexes[metaIndex]]);
          }
        }
      }
      result.SetSize(parametersToUse.Count);
      int queryParameterIndex = 0;

      String datetimeFormat = getDatetimeFormat();

      foreach (JSONParameter dbParam in parametersToUse) {
        // Direction codes: Input maps to 0, Output to 1, InputOutput to 2, and ReturnValue or any
        // other value to 1.
        int paramDirection = 1;
        switch (dbParam.Direction) {
          case ParameterDirection.Input:
            paramDirection = 0;
            break;
          case ParameterDirection.InputOutput:
            paramDirection = 2;
            break;
          case ParameterDirection.Output:
            paramDirection = 1;
            break;
          default:
            paramDirection = 1;
            break;
        }

        object o = dbParam.Value;
        // This test is true only when Value holds a DateTime.
        if (dbParam.Value as DateTime? != null) {
          DateTime dt = (DateTime) dbParam.Value;
          if (this.Connection != null) {
            bool useJavaCalendar = Connection.GetProviderConnection().connectionProperties.useJavaCalendar;
            // When useJavaCalendar is set, non-UTC values are converted to UTC; when it is not
            // set, UTC values are converted to local time. Other combinations pass through
            // unchanged.
            if (useJavaCalendar && dt.Kind != DateTimeKind.Utc) {
              dt = dt.ToUniversalTime();
            } else if (!useJavaCalendar && dt.Kind == DateTimeKind.Utc) {
              dt = dt.ToLocalTime();
            }
          }
          o = new DateTimeParameter(dt);
        } else if (dbParam.Value as TimeSpan? != null) {
          TimeSpan ts = (TimeSpan) dbParam.Value;
          // A TimeSpan is turned into a DateTime by adding NameUtilities.TimeShiftTicks to its
          // ticks, and is then tagged with type 2.
          DateTime time = new DateTime(ts.Ticks + NameUtilities.TimeShiftTicks);
          o = new DateTimeParameter(time);
          ((DateTimeParameter)o).setType(2);
        } else if (dbParam.Value == null || dbParam.Value == DBNull.Value) {
            o = null;
        }

        // An explicit DbType of DateTime, Date or Time overrides the tag set above. For example, a
        // TimeSpan sent with DbType.DateTime ends with type 0.
        if (o is DateTimeParameter) {
          if (DbType.DateTime == dbParam.DbType) {
            ((DateTimeParameter)o).setType(0);
          } else if (DbType.Date == dbParam.DbType) {
            ((DateTimeParameter)o).setType(1);
          } else if (DbType.Time == dbParam.DbType) {
            ((DateTimeParameter)o).setType(2);
          }
        }

        // Null and DBNull values keep the Object type. Otherwise an explicit DbType is used, and
        // DbType.Object is replaced by a type derived from the value's runtime type.
        int type = (int) DbType.Object;
        if (o != null) {
          type = (int) (dbParam.DbType == DbType.Object ? SchemaInspector.ToProviderNativeType(o.GetType()) : dbParam.DbType);
        }
        var param = result.Get(queryParameterIndex);
        // An empty slot gets a new QueryParameter, while an existing one is updated in place.
        // Binary values also carry the parameter's Size.
        if (param == null) {

          if (o is BinaryValue) {
            param = new QueryParameter(dbParam.GetSqlName(), type, paramDirection, (BinaryValue) o, dbParam.Size);
          } else {
            param = new QueryParameter(dbParam.GetSqlName(), type, paramDirection, o);
          }
          result.Set(queryParameterIndex, param);
        } else {
          param = result.Get(queryParameterIndex);
          param.SetName(dbParam.GetSqlName());
          param.SetDataType(type);
          param.SetDirection(paramDirection);

          if (o is BinaryValue) {
            param.SetValue((BinaryValue) o, dbParam.Size);
          } else {
            param.SetValue(o);
          }
        }
        // The datetime format is applied to every parameter when the connection defines one; with
        // no connection, getDatetimeFormat returns null and this is skipped.
        if (datetimeFormat != null) {
          param.SetDatetimeFormat(datetimeFormat);
        }

        queryParameterIndex++;
      }
      return result;
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        // Errors from cleaning the statement are ignored so disposal still finishes. After
        // disposal Parameters returns null and the parser cache is gone.
        lock(this) {
          if (this._adoStatement != null) {
            try {
              this._adoStatement.Clean();
            }catch(Exception){}
            this._adoStatement = null;
          }
          this._sqlParsers = null;
          this.parameters = null;
          _parameterCache = null;
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Must run before each execution. It throws when no Connection is set, and it binds the
    /// statement to the real provider connection or, when that is missing or closed, to the static
    /// fallback connection.
    /// </summary>
    private void VerifyConnectionPresentAndOpen() {
      if (this.Connection == null) {
        throw ExceptionTranslator.NotInitialized(240);
      }

      ProviderConnection connMgr = Connection.GetProviderConnection();
      StatementFactory providerFactory;
      if (connMgr == null || !connMgr.IsOpen()) {
        connMgr = DEFAULT_CONNECTION;
        providerFactory = connMgr.GetFactory();
      } else {    
        providerFactory = Connection.GetProviderFactory();	    
      }       
      
      if (_adoStatement == null) {
        _adoStatement = providerFactory.CreateStatement(connMgr, _commandType, this._commandText);
        _adoStatement.SetCommandTimeout(_commandTimeout);
      } else if (_commandText != null && ! _commandText.Equals(_adoStatement.GetParsedQuery().GetOriginal())) {
        _adoStatement.Clean();
        _adoStatement = providerFactory.CreateStatement(connMgr, _commandType, this._commandText);
        _adoStatement.SetCommandTimeout(_commandTimeout);
      } else if ((object) _adoStatement.GetConnection() != (object) connMgr) {
        _adoStatement.SetConnection(connMgr);
      }
      // The bits of the statement's returned value decide the next steps: bit 2 calls
      // Connection.Open instead of Initialize, and bit 4 calls Connection.ValidateLicense.
      int envState = _adoStatement.Should_Open_Close_Set();
      if (!connMgr.IsOpen()) {
        if ((envState & 2) > 0) {
          Connection.Open();
        } else {
          Connection.Initialize();
        }
        // After opening or initializing, the statement is moved from the fallback to the real
        // provider connection and reprepared, with its parsed query and fetch direction set again.
        _adoStatement.SetConnection(Connection.GetProviderConnection());
        _adoStatement.SetParsedQuery(_adoStatement.GetParsedQuery());
        _adoStatement.SetFetchDirection(_adoStatement.GetFetchDirection());
        _adoStatement.Reprepare();
      }
      if ((envState & 4) > 0) {
        Connection.ValidateLicense();
      }
    }

    /// <summary>
    /// Attached only for CommandBehavior.CloseConnection; closing the reader cleans the statement
    /// and then closes the connection.
    /// </summary>
    private void OnDataReaderClosed(object sender, EventArgs e) {
      if (_adoStatement != null) {
        _adoStatement.Clean();
      }
      if (Connection != null) {
        Connection.Close();
      }
    }

    /// <summary>
    /// The sender must be an ISPResultSet. Output, InputOutput and ReturnValue parameters are
    /// filled by SQL name and DbType code, and values that are result sets are wrapped in
    /// initialized readers.
    /// </summary>
    private void OnSPOutputResultFetched(object sender, EventArgs e) {
      ISPResultSet r = (ISPResultSet) sender;

      if (parameters != null) {
        foreach (JSONParameter p in parameters) {
          if (p.Direction == ParameterDirection.Output 
              || p.Direction == ParameterDirection.InputOutput
              || p.Direction == ParameterDirection.ReturnValue
              ) {
            try {
              p.Value = r.GetOutputValue(p.GetSqlName(), (int) p.DbType);
              if (p.Value is IResultSet) {
                JSONDataReader resultSetDataReader = new JSONDataReader((global::EvdeFen.Sql.IResultSet) p.Value, p.GetSqlName(), SchemaInspector.ToBehaviorFlags(CommandBehavior.Default));
                resultSetDataReader.Init();
                p.Value = resultSetDataReader;
              }
            }catch(Exception) {}
          }
        }
      }
    }
    
    private string getDatetimeFormat() {
      if (Connection == null) {
        return null;
      }
      // Reads the source datetime string format option, with null as the default when the option
      // is not set.
      return (string)Connection.GetProviderConnection().GetOptions(global::EvdeFen.Sql.DbOptions.SourceDatetimeStringFormat, null);
    }

    #endregion
	}
}
