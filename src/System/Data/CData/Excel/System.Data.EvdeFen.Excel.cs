/*
 * Defines an ADO.NET command class and a matching command builder. ExcelCommand keeps one lazily
 * created statement object. VerifyConnectionPresentAndOpen creates, rebuilds or rebinds that
 * statement before each execution. DeriveParameters turns the public parameter collection into a
 * reused QueryParameterCollection that is passed to jSH. Output and return values are copied back
 * onto the parameters by OnSPOutputResultFetched. The Begin/End methods run the synchronous paths
 * through delegate BeginInvoke, and one shared pending flag blocks overlapping calls.
 * ExcelCommandBuilder supplies bracket quoting and "@p"-style parameter names so that
 * DbCommandBuilder can generate insert, update and delete commands for a data adapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;
using CTConnection = SharePointConnector.DefaultConnectionHandle;
namespace System.Data.CData.Excel {
	[System.ComponentModel.Designer("System.Data.CData.Excel.ExcelCommandDesigner, System.Data.CData.Excel.Designer, Version=23.0.0.0, Culture=neutral, PublicKeyToken=f57f3fbecba6b076")]
	public class ExcelCommand : SharePointConnector.CDataCommandBase, IDbCommand, IDisposable, System.ICloneable
	{
		/// <summary>
		/// Backing field for UpdatedRowSource. It is internal, so other types in the assembly can
		/// read or set it directly.
		/// </summary>
		internal UpdateRowSource updatedRowSource;
		private ExcelConnection providerexcelConnection;
		private int _commandTimeout;
		/// <summary>
		/// The statement currently bound to this command. It stays null until Prepare or
		/// VerifyConnectionPresentAndOpen creates it, and it is rebuilt whenever CommandText no
		/// longer matches the text it was built from.
		/// </summary>
		private SharePointConnector.AdoStatement _adoStatement;
		private ExcelParameterCollection parameters = new ExcelParameterCollection();
		private bool _designTimeVisible = true;
		private string _commandText = "";
		/// <summary>
		/// CommandType is stored as its int value, so FillDeriveParameters compares it with casts
		/// of the enum values.
		/// </summary>
		private int _commandType = (int)System.Data.CommandType.Text;
		private object SyncObject = new object();
		/// <summary>
		/// Guarded by SyncObject. A single flag covers both the reader and non-query async paths,
		/// so only one Begin call of either kind can be outstanding at a time.
		/// </summary>
		private bool _pendingAsyncRequest;
		/// <summary>
		/// Reused on every DeriveParameters call. Entries are updated in place rather than
		/// reallocated for each execution.
		/// </summary>
		QueryParameterCollection _parameterCache = new QueryParameterCollection();
		private ExcelCommand.NonQueryEventHandler _nonQueryEvent;
		private ExcelCommand.ReaderQueryEventHandler _readerQueryEvent;
		private Dictionary<string, SqlParser> _sqlParsers;
		/// <summary>
		/// Context variables, keyed by lower-cased name, are handed to the statement before each
		/// prepare or execution.
		/// </summary>
		SharePointConnector.ValueMap<string, string> _contextVariables = new SharePointConnector.ValueMap<string, string>();
		private ExcelTransaction transaction;
		public ExcelCommand() : this(null, null)
		{
		}
		public ExcelCommand(string commandText) : this(commandText, null)
		{
		}
		/// <summary>
		/// The copy shares the source's connection and transaction objects. Each parameter is added
		/// through its own Clone(), so adding or removing parameters on the copy leaves the source
		/// collection unchanged.
		/// </summary>
		public ExcelCommand(ExcelCommand cmd) : this(cmd.CommandText, cmd.Connection)
		{
			CommandTimeout = cmd.CommandTimeout;
			CommandType = cmd.CommandType;
			DesignTimeVisible = cmd.DesignTimeVisible;
			Transaction = cmd.Transaction;
			UpdatedRowSource = cmd.UpdatedRowSource;
			foreach (ExcelParameter p in cmd.Parameters)
			{
				Parameters.Add(p.Clone());
			}
		}
		public ExcelCommand(string commandText, ExcelConnection connection) : this(commandText, connection, null)
		{
		}
		public ExcelCommand(string commandText, ExcelConnection connection, ExcelTransaction transaction)
		{
			// Ordinal comparison makes parser cache keys case-sensitive: "select 1" and "SELECT 1"
			// are parsed and cached separately.
			_sqlParsers = new Dictionary<string, SqlParser>(StringComparer.Ordinal);
			this.Connection = connection;
			CommandText = commandText;
			this.Transaction = transaction;
		}
		public override string CommandText
		{
			get
			{
				return _commandText;
			}
			set
			{
				_commandText = value;
			}
		}
		protected override DbConnection DbConnection
		{
			get
			{
				return providerexcelConnection;
			}
			set
			{
				// Assigning a DbConnection that is not an ExcelConnection throws
				// InvalidCastException. Null passes through and clears the connection.
				providerexcelConnection = (ExcelConnection)value;
			}
		}
		public ExcelConnection Connection
		{
			get
			{
				return providerexcelConnection;
			}
			set
			{
				providerexcelConnection = value;
			}
		}
		public override int CommandTimeout
		{
			get
			{
				return _commandTimeout;
			}
			set
			{
				// If a statement already exists, the new timeout is forwarded to it so it applies
				// without rebuilding. Otherwise it is applied when the statement is created.
				_commandTimeout = value;
				if (_adoStatement != null)
					_adoStatement.v(_commandTimeout);
			}
		}
		public override CommandType CommandType
		{
			get
			{
				return (CommandType)_commandType;
			}
			set
			{
				_commandType = (int)value;
			}
		}
		protected override DbParameterCollection DbParameterCollection
		{
			get
			{
				return Parameters;
			}
		}
		public ExcelParameterCollection Parameters
		{
			get
			{
				return parameters;
			}
		}
		[DefaultValue(true)]
		[Browsable(false)]
		[DesignOnly(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool DesignTimeVisible
		{
			get
			{
				return _designTimeVisible;
			}
			set
			{
				_designTimeVisible = value;
			}
		}
		protected override DbTransaction DbTransaction
		{
			get
			{
				return Transaction;
			}
			set
			{
				Transaction = (ExcelTransaction)value;
			}
		}
		public ExcelTransaction Transaction
		{
			get
			{
				return transaction;
			}
			set
			{
				transaction = value;
			}
		}
		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				return updatedRowSource;
			}
			set
			{
				updatedRowSource = value;
			}
		}
		public override void Cancel()
		{
			// Does nothing if no statement has been created yet.
			if (_adoStatement != null)
			{
				_adoStatement.jWN();
			}
		}
		protected override DbParameter CreateDbParameter()
		{
			return new ExcelParameter();
		}
		public ExcelParameter CreateParameter()
		{
			return new ExcelParameter();
		}
		public override int ExecuteNonQuery()
		{
			return ExecuteNonQuery(CommandBehavior.Default);
		}
		/// <summary>
		/// Runs as a single-row reader and returns column 0 of the first row. When there is no row,
		/// the result is null rather than DBNull.
		/// </summary>
		public override object ExecuteScalar()
		{
			VerifyConnectionPresentAndOpen();
			using (DbDataReader r = ExecuteReader(CommandBehavior.SingleRow))
			{
				if (r.Read())
				{
					return r.GetValue(0);
				}
			}
			return null;
		}
		public IAsyncResult BeginExecuteNonQuery()
		{
			return BeginExecuteNonQuery(CommandBehavior.Default, null, null);
		}
		public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, object state)
		{
			return BeginExecuteNonQuery(CommandBehavior.Default, callback, state);
		}
		/// <summary>
		/// The pending flag is cleared before EndInvoke, so it is reset even when the asynchronous
		/// execution ends with an exception.
		/// </summary>
		public int EndExecuteNonQuery(IAsyncResult asyncResult)
		{
			lock (SyncObject)
			{
				_pendingAsyncRequest = false;
			}
			return _nonQueryEvent.EndInvoke(asyncResult);
		}
		public void SetContextVariable(string variableName, string variableValue)
		{
			// Keys are lower-cased, so "Region" and "REGION" address the same variable. A null
			// name throws NullReferenceException.
			_contextVariables.Add(variableName.ToLower(), variableValue);
		}
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteDataReader(behavior);
		}
		private ExcelDataReader ExecuteDataReader(CommandBehavior behavior)
		{
			VerifyConnectionPresentAndOpen();
			try
			{
				ExcelDataReader reader = null;
				// Only CommandBehavior.CloseConnection attaches OnDataReaderClosed. Otherwise the
				// delegate is null, and adding null to the Closed event later has no effect.
				System.EventHandler closeConnection = ((behavior & CommandBehavior.CloseConnection) != 0) ? new System.EventHandler(OnDataReaderClosed) : null;
				_adoStatement.f(SharePointConnector.DataTypeConverter.b(behavior));
				string name;
				// Without a gv() result the reader is named with the constant CommonConstants.P.
				// Otherwise it takes that object's alias.
				if (_adoStatement.gv() == null)
				{
					name = SharePointConnector.CommonConstants.P;
				}
				else
				{
					name = _adoStatement.gv().GetAlias();
				}
				reader = new ExcelDataReader(_adoStatement.jSH(DeriveParameters()), name, SharePointConnector.DataTypeConverter.b(behavior));
				if (_adoStatement.U())
				{
					reader.e(1);
				}
				reader.D(new System.EventHandler(OnSPOutputResultFetched));
				// Must be attached before the reader is returned, so a CloseConnection reader
				// releases the statement and connection when the caller closes it.
				reader.Closed += closeConnection;
				reader.J(Connection.h().wH());
				reader.U();
				return reader;
			}
			catch (Exception ex)
			{
				// Exceptions whose inner exception is a DbException are rethrown unchanged. All
				// others are wrapped with code 500 and the message "Could not execute the
				// specified command".
				if (ex.InnerException is DbException)
				{
					throw;
				}
				throw SharePointConnector.ErrorMessages4.BuildException(500, SharePointConnector.MessageFormatter.J("Could not execute the specified command: {0}", new object[] {ex.Message}), ex);
			}
		}
		private int ExecuteNonQuery(CommandBehavior behavior)
		{
			VerifyConnectionPresentAndOpen();
			IResultSet result = null;
			try
			{
				_adoStatement.f(SharePointConnector.DataTypeConverter.b(behavior));
				result = _adoStatement.jSH(DeriveParameters());
				if (result != null)
				{
					// The row count is read before the results are walked, so walking through
					// NextResult cannot change the count that is returned.
					int recordsAffected = result.GetRowsAffected();
					// With multiple result sets, each one is visited and only those reporting
					// IsSPResult feed output parameters. A single ISPResultSet is handled
					// directly. Any other result only yields its row count.
					if (result is IMultipleResultSet)
					{
						IMultipleResultSet multipleResultSet = (IMultipleResultSet)result;
						do
						{
							if (multipleResultSet.IsSPResult())
							{
								OnSPOutputResultFetched(multipleResultSet, new System.EventArgs());
							}
						}
						while (multipleResultSet.NextResult());
					}
					else if (result is ISPResultSet)
					{
						OnSPOutputResultFetched(result, new System.EventArgs());
					}
					return recordsAffected;
				}
				return 0;
			}
			catch (Exception ex)
			{
				if (ex.InnerException is DbException)
				{
					throw;
				}
				throw SharePointConnector.ErrorMessages4.BuildException(500, SharePointConnector.MessageFormatter.J("Could not execute the specified command: {0}", new object[] {ex.Message}), ex);
			}
			finally
			{
				// Runs on success and on failure. The result is always closed, and the statement
				// is released through jWu only when y() returns null.
				if (result != null)
				{
					result.Close();
				}
				if (_adoStatement.y() == null)
				{
					_adoStatement.jWu();
				}
			}
		}
		private IAsyncResult BeginExecuteNonQuery(CommandBehavior behavior, AsyncCallback callback, object state)
		{
			// Check-and-set happens under the lock, so two threads calling Begin together cannot
			// both pass. The second one throws.
			lock (SyncObject)
			{
				if (_pendingAsyncRequest)
					throw SharePointConnector.ErrorMessages4.CreateExceptionWithMessage(500, SharePointConnector.MessageFormatter.J("The command execution cannot proceed due to a pending asynchronous operation already in progress."
				, new object[] {""}));
				_pendingAsyncRequest = true;
			}
			// The delegate is kept in a field because the End method needs the same instance to
			// call EndInvoke. A new Begin call overwrites it.
			_nonQueryEvent = new ExcelCommand.NonQueryEventHandler(ExecuteNonQuery);
			return _nonQueryEvent.BeginInvoke(behavior, callback, state);
		}
		public ExcelDataReader ExecuteReader()
		{
			// Only one reader kept in O is tracked per command. A still-open earlier reader is
			// closed before the new one replaces it.
			if (O != null && !O.IsClosed)
			{
				O.Close();
			}
			O = base.ExecuteReader();
			return (ExcelDataReader)O;
		}
		public ExcelDataReader ExecuteReader(CommandBehavior behavior)
		{
			if (O != null && !O.IsClosed)
			{
				O.Close();
			}
			O = base.ExecuteReader(behavior);
			return (ExcelDataReader)O;
		}
		public IAsyncResult BeginExecuteReader(CommandBehavior behavior)
		{
			return BeginExecuteReader(null, null, behavior);
		}
		public IAsyncResult BeginExecuteReader()
		{
			return BeginExecuteReader(null, null, CommandBehavior.Default);
		}
		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object state)
		{
			return BeginExecuteReader(callback, state, CommandBehavior.Default);
		}
		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object state, CommandBehavior behavior)
		{
			// Shares the same pending flag as BeginExecuteNonQuery, so a reader Begin fails while
			// a non-query Begin is outstanding, and the reverse.
			lock (SyncObject)
			{
				if (_pendingAsyncRequest)
					throw SharePointConnector.ErrorMessages4.CreateExceptionWithMessage(500, SharePointConnector.MessageFormatter.J("The command execution cannot proceed due to a pending asynchronous operation already in progress."
				, new object[] {""}));
				_pendingAsyncRequest = true;
			}
			_readerQueryEvent = new ExcelCommand.ReaderQueryEventHandler(ExecuteReader);
			return _readerQueryEvent.BeginInvoke(behavior, callback, state);
		}
		public ExcelDataReader EndExecuteReader(IAsyncResult asyncResult)
		{
			lock (SyncObject)
			{
				_pendingAsyncRequest = false;
			}
			return _readerQueryEvent.EndInvoke(asyncResult);
		}
		private delegate int NonQueryEventHandler(CommandBehavior behavior);
		private delegate ExcelDataReader ReaderQueryEventHandler(CommandBehavior behavior);
		/// <summary>
		/// A single static handle shared by every command. VerifyConnectionPresentAndOpen falls
		/// back to it when the connection context is missing or its w() check fails.
		/// </summary>
		static CTConnection DEFAULT_CONNECTION = new SharePointConnector.DefaultConnectionHandle(SharePointConnector.ProviderInfo.EditionName);
		public override void Prepare()
		{
			// Prepare is a silent no-op without an open connection. No exception is thrown, and
			// the statement stays as it was.
			if (Connection == null || Connection.State != ConnectionState.Open)
			{
				return;
			}
			if (_adoStatement == null)
			{
				_adoStatement = providerexcelConnection.J(_commandType, _commandText);
				_adoStatement.v(_commandTimeout);
			}
			else if (_commandText != null && !_commandText.Equals(_adoStatement.v().GetOriginal()))
			{
				// The command text has changed since the statement was built, so the old statement
				// is released before a replacement is created from the current type and text.
				_adoStatement.jWu();
				_adoStatement = providerexcelConnection.J(_commandType, _commandText);
				_adoStatement.v(_commandTimeout);
			}
			// Context variables are passed again on every Prepare, so values added since the last
			// call reach the statement.
			_adoStatement.b(_contextVariables);
			_adoStatement.jWA();
		}
		public void BuildParameters()
		{
		}
		/// <summary>
		/// Walks the chain that starts at Fz() and follows GetNext(), collecting warnings from each
		/// element that implements IWarningsSupport. Null warning lists are skipped. If the
		/// connection context is null, an empty list is returned. A null Connection throws.
		/// </summary>
		public List<SQLWarning> GetWarnings()
		{
			List<SQLWarning> warnings = new List<SQLWarning>();
			SharePointConnector.ConnectionContext2 connection = Connection.h();
			if (connection != null)
			{
				IDataAccess current = connection.Fz();
				while (current != null)
				{
					if (current is IWarningsSupport)
					{
						List<SQLWarning> w = ((IWarningsSupport)current).GetWarnings();
						if (w != null)
						{
							warnings.AddRange(w);
						}
					}
					current = current.GetNext();
				}
			}
			return warnings;
		}
		public void ClearWarnings()
		{
			SharePointConnector.ConnectionContext2 connection = Connection.h();
			if (connection != null)
			{
				IDataAccess current = connection.Fz();
				while (current != null)
				{
					if (current is IWarningsSupport)
					{
						((IWarningsSupport)current).ClearWarnings();
					}
					current = current.GetNext();
				}
			}
		}
		/// <summary>
		/// Parsed statements are cached per command text, compared ordinally with case significant.
		/// A null commandText throws from the dictionary.
		/// </summary>
		internal override SqlParser GetSqlParser(string commandText)
		{
			string key = commandText;
			SqlParser parser;
			if (_sqlParsers.TryGetValue(key, out parser))
			{
				return parser;
			}
			// If Parse throws, nothing is added, so the next call with the same text tries to
			// parse again.
			_sqlParsers.Add(key, SqlParser.Parse(commandText));
			return _sqlParsers[key];
		}
		internal override SharePointConnector.AdoStatement GetCDataStatement()
		{
			return _adoStatement;
		}
		internal override Hashtable GetContextVariables()
		{
			return _contextVariables;
		}
		internal void FillDeriveParameters()
		{
			string spName = CommandText;
			// Rejects both null and "" before any work, so a blank CommandText never reaches the
			// schema lookup or Prepare.
			if (string.IsNullOrEmpty(spName))
			{
				throw SharePointConnector.ErrorMessages4.CreateExceptionWithMessage(500, SharePointConnector.MessageFormatter.J("{0} property has not been initialized", new object[]{"CommandText"}));
			}
			try
			{
				// For stored procedures, the parameter list is rebuilt from the
				// ProcedureParameters schema rows. PARAMETER_MODE "OUT" or "INOUT" (any case) maps
				// to Output or InputOutput. A null or any other mode, including "IN", stays Input.
				if (_commandType == (int)CommandType.StoredProcedure)
				{
					parameters.Clear();
					foreach (DataRow row in Connection.GetSchema(SharePointConnector.MetaDataCollectionNames.ProcedureParameters, new string[] {spName}).Rows)
					{
						string name = row["PARAMETER_NAME"] as string;
						DbType dbType = SharePointConnector.DataTypeConverter.o(row["PROVIDER_TYPE"] as Type);
						ExcelParameter parameter = new ExcelParameter(name, dbType);
						string direction = row["PARAMETER_MODE"] as string;
						var paramDirection = ParameterDirection.Input;
						if (direction != null)
						{
							StringComparison comparison = StringComparison.InvariantCultureIgnoreCase;
							if (direction.Equals("OUT", comparison))
							{
								paramDirection = ParameterDirection.Output;
							}
							else if (direction.Equals("INOUT", comparison))
							{
								paramDirection = ParameterDirection.InputOutput;
							}
						}
						parameter.Direction = paramDirection;
						parameters.Add(parameter);
					}
				}
				else if (_commandType == (int)CommandType.Text)
				{
					// Prepare runs before the clear. If the connection is not open, Prepare
					// returns without building a statement, the guard below fails, and the
					// collection is simply left empty.
					this.Prepare();
					parameters.Clear();
					if (_adoStatement != null && _adoStatement.v() != null && _adoStatement.v().GetStatement() != null)
					{
						SqlStatement stmt = _adoStatement.v().GetStatement();
						List<QueryParameter> paramList = new List<QueryParameter>();
						SqlUtilities.CollectParameters(stmt, paramList);
						foreach (QueryParameter param in paramList)
						{
							// Repeated placeholders produce one parameter, and the first
							// occurrence decides its value and type. For example, text that uses
							// the same name twice yields a single entry. Command types other than
							// StoredProcedure and Text leave the collection untouched.
							if (!parameters.Contains(param.GetName()))
							{
								ExcelParameter parameter = new ExcelParameter(param.GetName(), param.GetOriginalValue(), SharePointConnector.DataTypeConverter.uL(param.GetDataType()));
								parameters.Add(parameter);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw SharePointConnector.ErrorMessages4.WrapAsExcelException(ex);
			}
		}
		/// <summary>
		/// Builds the positional list that is passed to the statement. Parameters may first be
		/// reordered to match the procedure's declared order. ReturnValue parameters are dropped.
		/// Each remaining value is converted and written into the reused cache slot at the next
		/// index.
		/// </summary>
		internal override QueryParameterCollection DeriveParameters()
		{
			QueryParameterCollection cache = _parameterCache;
			ExcelParameterCollection orderedParameters = Parameters;
			// Reordering only applies when the statement is a StoredProcedureStatement and the
			// check on the first parameter's Fd() against "?" passes. In every other case the
			// collection's own order is used.
			if (_adoStatement is SharePointConnector.StoredProcedureStatement && Parameters.Count > 0 && SharePointConnector.AttributeMatcher.IC(Parameters[0].Fd(), "?", false))
			{
				SharePointConnector.StoredProcedureInfo slp = ((SharePointConnector.StoredProcedureStatement)_adoStatement).GetAllParameters();
				int parameterCount = slp.a().GetCount();
				// Each entry holds the index of the first command parameter matched to procedure
				// parameter i, or -1. For example, procedure parameters (A, B, C) with command
				// parameters [C, A] give [1, -1, 0].
				int[] parameterIndexes = new int[parameterCount];
				for (int i = 0; i < parameterCount; i++)
				{
					SpParameterInfo spParam = slp.x(i);
					parameterIndexes[i] = -1;
					for (int n = 0; n < Parameters.Count; n++)
					{
						if (SharePointConnector.AttributeMatcher.o(Parameters[n].Fd(), 1, spParam.GetParameterName(), 0))
						{
							parameterIndexes[i] = n;
							break;
						}
					}
				}
				// Unmatched procedure positions are skipped, so in the example above the ordered
				// list becomes [A, C]. Command parameters that match no procedure parameter are
				// left out.
				orderedParameters = new ExcelParameterCollection();
				for (int i = 0; i < parameterCount; i++)
				{
					if (parameterIndexes[i] >= 0)
					{
						orderedParameters.Add(Parameters[parameterIndexes[i]]);
					}
				}
			}
			// The cache is sized for every parameter, then shrunk by one for each ReturnValue. For
			// example, 3 parameters with one ReturnValue end at size 2, and idx only reaches 0 and
			// 1.
			cache.SetSize(orderedParameters.Count);
			int idx = 0;
			foreach (ExcelParameter parameter in orderedParameters)
			{
				if (parameter.Direction == ParameterDirection.ReturnValue)
				{
					cache.SetSize(cache.Count - 1);
				}
				else
				{
					// The direction code is 0 for Input, 1 for Output and 2 for InputOutput.
					// ReturnValue never gets here, so the initial 1 only covers directions outside
					// these cases.
					var db = 1;
					switch (parameter.Direction)
					{
						case ParameterDirection.Input:
							db = 0;
							break;
						case ParameterDirection.Output:
							db = 1;
							break;
						case ParameterDirection.InputOutput:
							db = 2;
							break;
					}
					object value = parameter.Value;
					if (parameter.Value is DateTime)
					{
						DateTime dt = (DateTime)parameter.Value;
						if (Connection != null)
						{
							// When the connection flag read through h().jcq.L is set, non-UTC
							// values are converted to UTC. When it is clear, UTC values are
							// converted to local time. Local and Unspecified values pass through
							// unchanged in that second case.
							bool useUtc = Connection.h().jcq.L;
							if (useUtc && dt.Kind != DateTimeKind.Utc)
							{
								dt = dt.ToUniversalTime();
							}
							else if ((!useUtc) && dt.Kind == DateTimeKind.Utc)
							{
								dt = dt.ToLocalTime();
							}
						}
						value = new SharePointConnector.DateTimeValue2(dt);
					}
					else if (parameter.Value is TimeSpan)
					{
						if (GetUseRSBTime())
						{
							TimeSpan ts = (TimeSpan)parameter.Value;
							// The sub-second part is converted from ticks to nanoseconds: 0.25 s
							// is 2,500,000 ticks, and 2,500,000 * 100 gives 250,000,000. The
							// remainder is below 10,000,000, so the product fits in an int.
							value = SharePointConnector.TimeSpanValue.y(ts.Hours, ts.Minutes, ts.Seconds, (int)(ts.Ticks % TimeSpan.TicksPerSecond) * 100);
						}
						else
						{
							// Without the UseRSBTime option, the TimeSpan is shifted by the fixed
							// offset into a DateTime value and marked with oo(2). The DbType check
							// below runs afterwards and can override that mark.
							value = new SharePointConnector.DateTimeValue2(new DateTime(((TimeSpan)parameter.Value).Ticks + SharePointConnector.TicksOffset.jqu));
							((SharePointConnector.DateTimeValue2)value).oo(2);
						}
					}
					else if (parameter.Value == DBNull.Value)
					{
						// DBNull is sent as a plain null, which then takes the null branch of the
						// data type selection below.
						value = null;
					}
					// This runs after the DateTime and TimeSpan conversions, so an explicit DbType
					// of DateTime, Date or Time decides the final oo() value.
					if (value is SharePointConnector.DateTimeValue2)
					{
						if (DbType.DateTime == parameter.DbType)
						{
							((SharePointConnector.DateTimeValue2)value).oo(0);
						}
						else if (DbType.Date == parameter.DbType)
						{
							((SharePointConnector.DateTimeValue2)value).oo(1);
						}
						else if (DbType.Time == parameter.DbType)
						{
							((SharePointConnector.DateTimeValue2)value).oo(2);
						}
					}
					// With a non-null value, DbType.Object infers the type from the value's
					// runtime type, and any other DbType is used as-is. A null value keeps the
					// default 13 unless Ft() is true, in which case the DbType is used.
					var dataType = 13;
					if (value != null)
					{
						dataType = (int)(parameter.DbType == DbType.Object ? SharePointConnector.DataTypeConverter.o(value.GetType()) : parameter.DbType);
					}
					else if (parameter.Ft())
					{
						dataType = (int)parameter.DbType;
					}
					// Existing cache slots are reused and every field is overwritten, so no name,
					// type, direction or value carries over from an earlier execution.
					QueryParameter cacheParameter = cache.Get(idx);
					if (cacheParameter == null)
					{
						if (value is SharePointConnector.ByteSource2)
						{
							cacheParameter = new QueryParameter(parameter.FQ(), dataType, db, (SharePointConnector.ByteSource2)value, parameter.Size);
						}
						else
						{
							cacheParameter = new QueryParameter(parameter.FQ(), dataType, db, value);
						}
						cache.Set(idx, cacheParameter);
					}
					else
					{
						cacheParameter = cache.Get(idx);
						cacheParameter.SetName(parameter.FQ());
						cacheParameter.SetDataType(dataType);
						cacheParameter.SetDirection(db);
						if (value is SharePointConnector.ByteSource2)
						{
							cacheParameter.SetValue((SharePointConnector.ByteSource2)value, parameter.Size);
						}
						else
						{
							cacheParameter.SetValue(value);
						}
					}
					// Every cached parameter gets the connection's dV() date formats. This
					// dereferences Connection without a null check.
					cacheParameter.SetSourceDateTimeFormats(Connection.h().dV());
					idx++;
				}
			}
			return cache;
		}
		object System.ICloneable.Clone()
		{
			// Returns a new command built through the copy constructor, so the clone shares
			// connection and transaction but gets cloned parameters.
			return new ExcelCommand(this);
		}
		protected override void Close()
		{
			// The lock covers statement release and field clearing. Errors while releasing the
			// statement are swallowed so that the remaining cleanup and base.Close still run.
			lock (this)
			{
				if (_adoStatement != null)
				{
					try
					{
						_adoStatement.jWu();
					}
					catch
					{
					}
					_adoStatement = null;
				}
				// After Close, Parameters returns null and the parser cache is gone. The command
				// is not meant to be executed again.
				_sqlParsers = null;
				parameters = null;
				_parameterCache = null;
			}
			base.Close();
		}
		private void VerifyConnectionPresentAndOpen()
		{
			// A missing connection fails with error 240 before any statement work starts.
			if (Connection == null)
			{
				throw SharePointConnector.ErrorMessages4.CreateException(240);
			}
			SharePointConnector.StatementFactory connection;
			SharePointConnector.ConnectionContext2 cdataConnection = Connection.h();
			// If the context is null or its w() check fails, the shared DEFAULT_CONNECTION and its
			// dW() factory are used. Otherwise the connection's own K() factory is used.
			if (cdataConnection == null || !cdataConnection.w())
			{
				cdataConnection = DEFAULT_CONNECTION;
				connection = cdataConnection.dW();
			}
			else
			{
				connection = Connection.K();
			}
			// There are three cases: no statement yet, so one is created; the text changed, so the
			// statement is released and recreated; or the statement is bound to a different
			// context, so it is only rebound through p().
			if (_adoStatement == null)
			{
				_adoStatement = connection.dt(cdataConnection, _commandType, _commandText);
				_adoStatement.v(_commandTimeout);
			}
			else if (_commandText != null && !_commandText.Equals(_adoStatement.v().GetOriginal()))
			{
				_adoStatement.jWu();
				_adoStatement = connection.dt(cdataConnection, _commandType, _commandText);
				_adoStatement.v(_commandTimeout);
			}
			else if (_adoStatement.a() != cdataConnection)
			{
				_adoStatement.p(cdataConnection);
			}
			_adoStatement.b(_contextVariables);
			// Flag bits from jWX() control the steps below. Bit 2 chooses Open over Initialize,
			// and bit 4 triggers ValidateLicense.
			int verificationFlags = _adoStatement.jWX();
			// This uses the local cdataConnection. If the shared default was substituted above,
			// the real connection is opened or initialized, and the statement is rebound to its
			// context and refreshed.
			if (!cdataConnection.w())
			{
				if ((verificationFlags & 2) > 0)
				{
					Connection.Open();
				}
				else
				{
					Connection.Initialize();
				}
				_adoStatement.p(Connection.h());
				_adoStatement.jSQ(_adoStatement.v());
				_adoStatement.J(_adoStatement.K());
				_adoStatement.jWO();
			}
			if ((verificationFlags & 4) > 0)
			{
				Connection.ValidateLicense();
			}
		}
		private void OnDataReaderClosed(object sender, EventArgs e)
		{
			// Used only for CommandBehavior.CloseConnection readers. Closing such a reader
			// releases the statement and then closes the command's connection.
			if (_adoStatement != null)
			{
				_adoStatement.jWu();
			}
			if (Connection != null)
			{
				Connection.Close();
			}
		}
		private void OnSPOutputResultFetched(object sender, EventArgs e)
		{
			ISPResultSet rs = (ISPResultSet)sender;
			// The null check covers commands that were already closed, since Close sets parameters
			// to null.
			if (parameters != null)
			{
				foreach (ExcelParameter param in parameters)
				{
					try
					{
						// Exceptions are caught per parameter, so one failing lookup leaves that
						// parameter's value as it was but still lets the others be filled.
						if ((param.Direction == ParameterDirection.Output) || (param.Direction == ParameterDirection.InputOutput))
						{
							param.Value = rs.GetOutputValue(param.FQ(), (int)param.DbType);
						}
						if (param.Direction == ParameterDirection.ReturnValue)
						{
							param.Value = rs.GetReturnValue((int)param.DbType);
						}
						// Runs for every direction, including Input. Any parameter whose value is
						// an IResultSet is replaced by a reader over it, named after the
						// parameter.
						if (param.Value is IResultSet)
						{
							ExcelDataReader reader = new ExcelDataReader((IResultSet)param.Value, param.FQ(), SharePointConnector.DataTypeConverter.b(CommandBehavior.Default));
							reader.U();
							param.Value = reader;
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}
		bool GetUseRSBTime()
		{
			// Without a connection the option counts as off. Otherwise the UseRSBTime option is
			// read with false as the default.
			if (Connection == null)
			{
				return false;
			}
			return Connection.h().SQ(DbOptions.UseRSBTime, false);
		}
	}
	public class ExcelCommandBuilder : DbCommandBuilder
	{
		public ExcelCommandBuilder()
		{
			// Both quote strings come from configuration and fall back to "[" and "]" when not
			// set.
			this.QuotePrefix = SharePointConnector.ProviderSetup.OptionBuilder.GetConfigAsString(DbOptions.IdentifierOpenQuote, "[");
			this.QuoteSuffix = SharePointConnector.ProviderSetup.OptionBuilder.GetConfigAsString(DbOptions.IdentifierCloseQuote, "]");
		}
		public ExcelCommandBuilder(ExcelDataAdapter dataAdapter) : this()
		{
			DataAdapter = dataAdapter;
		}
		public static void DeriveParameters(ExcelCommand command)
		{
			// A null command is reported as an ArgumentNullException wrapped by
			// WrapAsExcelException.
			if (command == null)
			{
				throw SharePointConnector.ErrorMessages4.WrapAsExcelException(new ArgumentNullException("command"));
			}
			try
			{
				command.FillDeriveParameters();
			}
			catch (System.OutOfMemoryException)
			{
				if (command != null & command.Connection != null & command.Connection.State == ConnectionState.Open)
				{
					command.Connection.Close();
				}
			}
			catch (System.StackOverflowException)
			{
				if (command != null & command.Connection != null & command.Connection.State == ConnectionState.Open)
				{
					command.Connection.Close();
				}
			}
		}
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow dataRow, StatementType statementType, bool whereClause)
		{
		}
		public override string QuoteIdentifier(string unquoted)
		{
			// Backslashes are escaped first, so the backslashes added for brackets are not doubled
			// again. For example, a]b becomes a\]b, then [a\]b] with the default quotes.
			unquoted = unquoted.Replace(@"\", @"\\").Replace(@"[", @"\[").Replace("]", @"\]");
			return QuotePrefix + unquoted + QuoteSuffix;
		}
		public override string UnquoteIdentifier(string quoted)
		{
			if (string.IsNullOrEmpty(quoted))
			{
				return quoted;
			}
			// Only a leading '[' triggers unquoting, and the last character is dropped without
			// being checked. For example, [a\]b] becomes a\]b and then a]b. The unescapes run in
			// reverse order of QuoteIdentifier.
			if (quoted[0] == '[')
			{
				quoted = quoted.Substring(1, quoted.Length - 2);
				quoted = quoted.Replace(@"\[", @"[").Replace(@"\]", @"]").Replace(@"\\", @"\");
			}
			return quoted;
		}
		public ExcelDataAdapter DataAdapter
		{
			get
			{
				return (ExcelDataAdapter)base.DataAdapter;
			}
			set
			{
				base.DataAdapter = value;
			}
		}
		public ExcelCommand GetDeleteCommand()
		{
			return (ExcelCommand)base.GetDeleteCommand();
		}
		public ExcelCommand GetDeleteCommand(bool useColumnsForParameterNames)
		{
			return (ExcelCommand)base.GetDeleteCommand(useColumnsForParameterNames);
		}
		public ExcelCommand GetInsertCommand()
		{
			return (ExcelCommand)base.GetInsertCommand();
		}
		public ExcelCommand GetInsertCommand(bool useColumnsForParameterNames)
		{
			return (ExcelCommand)base.GetInsertCommand(useColumnsForParameterNames);
		}
		protected override string GetParameterName(int ordinal)
		{
			// Ordinal 3 gives "@p3". Because GetParameterPlaceholder returns the same string,
			// generated SQL uses named placeholders that match the parameter names.
			return "@p" + ordinal.ToString();
		}
		protected override string GetParameterName(string name)
		{
			// A column named Id gives "@Id".
			return "@" + name;
		}
		protected override string GetParameterPlaceholder(int ordinal)
		{
			return GetParameterName(ordinal);
		}
		protected override DataTable GetSchemaTable(DbCommand srcCommand)
		{
			// The reader is closed in the finally block even if GetSchemaTable throws.
			IDataReader reader = srcCommand.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly);
			try
			{
				return reader.GetSchemaTable();
			}
			finally
			{
				reader.Close();
			}
		}
		public ExcelCommand GetUpdateCommand()
		{
			return (ExcelCommand)base.GetUpdateCommand();
		}
		public ExcelCommand GetUpdateCommand(bool useColumnsForParameterNames)
		{
			return (ExcelCommand)base.GetUpdateCommand(useColumnsForParameterNames);
		}
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			// DbCommandBuilder calls this both when detaching the old adapter, which is still
			// base.DataAdapter, and when attaching a new one. Equality therefore means
			// unsubscribe, and inequality means subscribe.
			if (adapter == base.DataAdapter)
			{
				((ExcelDataAdapter)adapter).RowUpdating -= new RowUpdatingEventHandler(OnRowUpdatingHandler);
			}
			else
			{
				((ExcelDataAdapter)adapter).RowUpdating += new RowUpdatingEventHandler(OnRowUpdatingHandler);
			}
		}
		void OnRowUpdatingHandler(object sender, System.Data.Common.RowUpdatingEventArgs e)
		{
			this.RowUpdatingHandler(e);
		}
		public override ConflictOption ConflictOption
		{
			// Only the getter is overridden, so this always reports OverwriteChanges whatever
			// value was assigned.
			get { return ConflictOption.OverwriteChanges; }
		}
	}
}
