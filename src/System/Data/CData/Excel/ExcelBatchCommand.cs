/*
 * Collects rows of parameter values for one ExcelCommand's statement and runs them as a batch.
 * Callers set values with SetParameterValue, queue the row with AddBatch and repeat, then call
 * ExectueBatch, which sends the queued rows group by group through a batch operation manager.
 * Named parameters are stored at the ordinal found in the prepared statement's parameter list, so
 * that map is built before the first value is stored. Rows are split into groups of at most the
 * configured batch size. OnExecuted clears the groups and the parameter map after every run,
 * successful or not.
 */
using SharePointConnector;
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace System.Data.CData.Excel
{
	public class ExcelBatchCommand : IDisposable
	{
		private ExcelCommand _command;
		private ExcelConnection _providerexcelConnection;
		private ExcelTransaction transaction;
		private IBatchOperationMgr _batchOperationMgr;
		private AdoStatement _adoStatement;
		private BatchGroups _batchGroups;
		/// <summary>
		/// Maximum rows per group; 0 puts every row into one group.
		/// </summary>
		private int _batchSize;
		/// <summary>
		/// Maps a parameter name without its leading '@' to its position in the statement; null
		/// until the first SetParameterValue and again after each execution.
		/// </summary>
		private Hashtable _paramMap;
		/// <summary>
		/// Values for the row being built; AddBatch hands this object to the groups and replaces
		/// it.
		/// </summary>
		private QueryParameterCollection _parameterCollection = new QueryParameterCollection();
		/// <summary>
		/// -1 means no timeout has been set, so none is pushed to the statement.
		/// </summary>
		private int _commandTimeout = -1;
		/// <summary>
		/// Keys are lower-cased by SetContextVariable and handed to the statement whenever
		/// InitializeStatement runs.
		/// </summary>
		private ValueMap<string, string> _contextVariables = new ValueMap<string, string>();
		/// <summary>
		/// The command's connection must already be open, and the statement is prepared from the
		/// command text at once.
		/// </summary>
		public ExcelBatchCommand(ExcelCommand command)
		{
			_command = command;
			_providerexcelConnection = command.Connection;
			VerifyConnectionPresentAndOpen();
			InitializeStatement();
			ConnectionContext2 connectionContext = _providerexcelConnection.GetConnectionContext();
			// When the source resolves batch size itself, _batchSize stays 0, so AddParameters
			// never splits rows into several groups.
			if (!connectionContext.GetBoolOption(DbOptions.SourceResolvesBatchSize, false))
			{
				_batchSize = connectionContext.GetIntOption("BatchSize", 0);
			}
		}

		~ExcelBatchCommand()
		{
			// Errors during cleanup are swallowed so the finalizer never throws.
			try
            {
                Dispose(true);
            }
			catch { }
		}

		public int CommandTimeout
		{
			get
            {
                return _commandTimeout;
            }

			// Pushed to an existing statement at once; a statement created later gets it in
			// InitializeStatement.
			set
			{
				_commandTimeout = value;
				if (_adoStatement != null)
				{
					_adoStatement.SetTimeout(_commandTimeout);
				}
			}
		}

		/// <summary>
		/// Reaches the statement the next time InitializeStatement runs, such as on the first
		/// SetParameterValue after construction or after an execution.
		/// </summary>
		public void SetContextVariable(String variableName, String variableValue)
		{
			_contextVariables.Add(variableName.ToLower(), variableValue);
		}

		protected DbTransaction DbTransaction
		{
			get
            {
                return Transaction;
            }

			set
			{
				// The explicit cast throws InvalidCastException for a transaction of another type;
				// null passes through.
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

		public void SetParameterValue(string paramName, Object paramValue, DbType paramType)
		{
			// Builds the name map and the pre-sized row on the first call after construction or
			// after an execution.
			InitializeParamMap();
			var paramSqlTypeOrdinal = (int)paramType;

			// The SQL type comes from the runtime type of the original value, read before the
			// conversions below replace it.
			if (paramType == DbType.Object && paramValue != null)
			{
				paramSqlTypeOrdinal = (int)DataTypeConverter.GetSqlType(paramValue.GetType());
			}
			if (paramValue is DateTime)
			{
				DateTime dateTime = (DateTime)paramValue;
				// With ConvertDateTimeToUtc on, local and unspecified values become UTC; with it
				// off, UTC values become local; other values are kept. Without a connection
				// nothing is converted.
				if (_providerexcelConnection != null)
				{
					bool useUtc = _providerexcelConnection.GetConnectionContext().Settings.ConvertDateTimeToUtc;
					if (useUtc && !(dateTime.Kind == DateTimeKind.Utc))
					{
						dateTime = dateTime.ToUniversalTime();
					}
					else
					{
						if (!useUtc)
						{
							if (dateTime.Kind == DateTimeKind.Utc)
							{
								dateTime = dateTime.ToLocalTime();
							}
						}
					}
				}
				paramValue = new DateTimeValue2(dateTime);
			}
			else
			{
				if (paramValue is TimeSpan)
				{
					// The TimeSpan's ticks are added to TicksOffset.BaseTicks, and the value gets
					// the same kind that DbType.Time sets below.
					paramValue = new DateTimeValue2(new DateTime(((TimeSpan)paramValue).Ticks + TicksOffset.BaseTicks));
					((DateTimeValue2)paramValue).SetKind(2);
				}
				else
				{
					if (paramValue is Byte[])
					{
						// The array is wrapped in a MemoryStream so arrays and streams both end up
						// as ByteSource2.
						paramValue = new ByteSource2(new System.IO.MemoryStream((Byte[])paramValue));
					}
					else
					{
						if (paramValue is System.IO.Stream)
						{
							paramValue = new ByteSource2((System.IO.Stream)paramValue);
						}
						else
						{
							if (paramValue == System.DBNull.Value)
							{
								paramValue = null;
							}
						}
					}
				}
			}
			// A DateTime, Date or Time DbType overrides the kind; other DbTypes leave it as it
			// was.
			if (paramValue is DateTimeValue2)
			{
				if (DbType.DateTime == paramType)
				{
					((DateTimeValue2)paramValue).SetKind(0);
				}
				else
				{
					if (DbType.Date == paramType)
					{
						((DateTimeValue2)paramValue).SetKind(1);
					}
					else
					{
						if (DbType.Time == paramType)
						{
							((DateTimeValue2)paramValue).SetKind(2);
						}
					}
				}
			}
			// The QueryParameter keeps the name as passed; only the lookup below drops a leading
			// '@'.
			QueryParameter queryparameter = new QueryParameter(paramName, paramSqlTypeOrdinal, paramValue);
			if (!AttributeMatcher.IsQuestionMark(paramName))
			{
				paramName = paramName[0] == '@' ? paramName.Substring(1) : paramName;
			}
			// Hashtable lookup is case-sensitive; names not in the map, including question-mark
			// placeholders, are appended after any pre-filled slots.
			if (_paramMap.Contains(paramName))
			{
				var ordinal = (int)_paramMap[paramName];
				// Pads with nulls when the row is shorter than the ordinal.
				while (_parameterCollection.Size() <= ordinal)
				{
					_parameterCollection.Add(null);
				}
				_parameterCollection.Set(ordinal, queryparameter);
			}
			else
			{
				_parameterCollection.Add(queryparameter);
			}
		}

		/// <summary>
		/// Queues the current row and starts a new one; the queued collection is kept by reference,
		/// so it is replaced rather than cleared.
		/// </summary>
		public void AddBatch()
		{
			if (_batchGroups == null)
			{
				_batchGroups = new BatchGroups(_batchSize);
			}
			try
			{
				_batchGroups.AddParameters(_parameterCollection);
			}
			finally
			{
				// Runs even if queuing fails, so the current values are always discarded; the new
				// row gets one null slot per mapped name, as InitializeParamMap does.
				if (_paramMap != null && _paramMap.Count != 0)
				{
					var parameterCount = _paramMap.Count;
					_parameterCollection = new QueryParameterCollection(parameterCount);
					for (int i = 0; i < parameterCount; i++)
                    {
                        _parameterCollection.Add(null);
                    }
				}
				else
				{
					_parameterCollection = new QueryParameterCollection();
				}
			}
		}

		/// <summary>
		/// Runs every queued row and returns an array sized to the number of rows. An error
		/// reported for a row does not stop later groups; the last one is thrown, wrapped, after
		/// all groups ran. Queued rows are consumed, so calling again without AddBatch returns an
		/// empty array.
		/// </summary>
		public int[] ExectueBatch()
		{
			VerifyConnectionPresentAndOpen();
			// The manager is created only once, from the statement prepared at that moment.
			InitializeBatch();
			if (_batchGroups == null)
			{
				_batchGroups = new BatchGroups(_batchSize);
			}
			// Example: with _batchSize 3 and seven rows the groups hold 3, 3 and 1, so the array
			// has 7 slots.
			int[] resultValue = new int[_batchGroups.GetTotalCount()];
			Exception lastException = null;
			try
			{
				int index = 0;
				bool isFirst = true;
				LinkedList<BatchGroup> batchGroupList = _batchGroups.GetBatchGroups();
				while (batchGroupList.Count > 0)
				{
					BatchGroup batchGroup = batchGroupList.First.Value;
					LinkedList<QueryParameterCollection> parameterCollections = batchGroup.GetParameterCollections();
					// Counted before the inner loop drains the list, because index must advance by
					// the number of rows sent.
					var count = parameterCollections.Count;
					while (parameterCollections.Count > 0)
					{
						_batchOperationMgr.AddBatch(_adoStatement.GetQuery(), parameterCollections.First.Value);
						parameterCollections.RemoveFirst();
					}
					batchGroupList.RemoveFirst();
					// Only the first group is flagged as first; OnExecuted resets the flag to true
					// for the next run.
					if (_batchOperationMgr is IBatchExecutionControl)
					{
						((IBatchExecutionControl)_batchOperationMgr).SetFirstBatch(isFirst);
					}
					int[] subResultValue = _batchOperationMgr.ExecuteBatch();
					// Keeps only the last error found; earlier ones are dropped.
					for (int i = 0; i < subResultValue.Length; i++)
					{
						Exception batchError = _batchOperationMgr.GetBatchError(i);
						if (batchError != null)
						{
							lastException = batchError;
						}
					}
					_batchOperationMgr.ClearBatch();
					// For groups of 3, 3 and 1 rows the copy offsets are 0, 3 and 6.
					Array.Copy(subResultValue, 0, resultValue, index, subResultValue.Length);
					index += count;
					isFirst = false;
				}
			}
			catch (Exception exception)
			{
				// An exception whose inner exception is a DbException is rethrown unchanged; any
				// other is wrapped with code 500 and its message.
				if (exception.InnerException is DbException)
				{
					throw;
				}
				throw ErrorMessages4.BuildException(500, MessageFormatter.Format("Execute batch command failed.", new object[] { exception.Message }), exception);
			}
			finally
			{
				// Runs on success and failure, so queued rows and the parameter map never outlive
				// an execution.
				OnExecuted();
			}
			if (lastException != null)
			{
				throw ErrorMessages4.BuildException(500, MessageFormatter.Format("Execute batch command failed.", new object[] { lastException.Message }), lastException);
			}
			return resultValue;
		}

		/// <summary>
		/// Splits queued rows into groups of at most batchSize; a size of 0 or less keeps every row
		/// in one group.
		/// </summary>
		private sealed class BatchGroups
		{
			int batchSize;
			LinkedList<BatchGroup> batchGroups = new LinkedList<BatchGroup>();

			public BatchGroups(int val)
			{
				batchSize = val;
			}

			public LinkedList<BatchGroup> GetBatchGroups()
			{
				return batchGroups;
			}

			public void AddParameters(QueryParameterCollection parameterCollection)
			{
				if (batchGroups.Count == 0)
				{
					BatchGroup batchGroup = new BatchGroup();
					batchGroup.AddParameters(parameterCollection);
					batchGroups.AddLast(batchGroup);
				}
				else
				{
					BatchGroup batchGroup = batchGroups.Last.Value;
					// A new group starts only once the last one is full.
					if (batchSize > 0 & batchGroup.GetCount() >= batchSize)
					{
						BatchGroup newBatchGroup = new BatchGroup();
						newBatchGroup.AddParameters(parameterCollection);
						batchGroups.AddLast(newBatchGroup);
					}
					else
					{
						batchGroup.AddParameters(parameterCollection);
					}
				}
			}

			/// <summary>
			/// Relies on every group but the last being full, which AddParameters ensures. Example:
			/// batchSize 3 with groups 3, 3, 1 gives 3 * 2 + 1 = 7.
			/// </summary>
			public int GetTotalCount()
			{
				if (batchGroups.Count <= 0)
				{
					return 0;
				}
				if (batchGroups.Count == 1)
				{
					return batchGroups.Last.Value.GetCount();
				}
				return (batchSize * (batchGroups.Count - 1)) + batchGroups.Last.Value.GetCount();
			}

			public void Clear()
            {
				if (batchGroups != null)
                {
					batchGroups.Clear();
				}
            }
		}

		/// <summary>
		/// Rows sent to the manager for one ExecuteBatch call, in queued order.
		/// </summary>
		private sealed class BatchGroup
		{
			LinkedList<QueryParameterCollection> parameterCollections = new LinkedList<QueryParameterCollection>();

			public LinkedList<QueryParameterCollection> GetParameterCollections()
			{
				return parameterCollections;
			}

			public void AddParameters(QueryParameterCollection parameterCollection)
			{
				parameterCollections.AddLast(parameterCollection);
			}

			public int GetCount()
			{
				return parameterCollections.Count;
			}
		}

		/* IDisposable.Dispose */

		public void Dispose()
        {
			Dispose(true);
		}

		/// <summary>
		/// Errors from Close are ignored, and finalization is suppressed because cleanup already
		/// ran.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
            {
				Close();
			}
			catch { }
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes the statement and drops queued and current rows; the connection taken from the
		/// command is left untouched.
		/// </summary>
		public void Close()
		{
			if (_adoStatement != null)
			{
				_adoStatement.Close();
			}
			if (_batchGroups != null)
            {
				_batchGroups.Clear();
			}
			if (_parameterCollection != null)
            {
                _parameterCollection.Clear();
            }
		}

		/// <summary>
		/// The context is checked before its open state, so a missing and a closed connection give
		/// different error codes.
		/// </summary>
		private void VerifyConnectionPresentAndOpen()
		{
			if (_providerexcelConnection == null || _providerexcelConnection.GetConnectionContext() == null)
			{
				throw ErrorMessages4.CreateException(240);
			}
			if (!_providerexcelConnection.GetConnectionContext().IsOpen())
			{
				throw ErrorMessages4.CreateException(201);
			}
		}

		/// <summary>
		/// Keeps one statement per batch command: created on first use, recreated when the command
		/// text no longer matches the statement's original query, otherwise only rebound to the
		/// connection's current context. A null CommandText keeps the existing statement.
		/// </summary>
		private void InitializeStatement()
		{
			StatementFactory adoProcess = this._providerexcelConnection.GetStatementFactory();
			ConnectionContext2 connector = this._providerexcelConnection.GetConnectionContext();
			var cmdText = _command.CommandText;
			if (_adoStatement == null)
			{
				_adoStatement = adoProcess.CreateStatement(connector, 1, cmdText);
				if (_commandTimeout != -1)
				{
					_adoStatement.SetTimeout(_commandTimeout);
				}
			}
			else
			{
				if (cmdText != null && !cmdText.Equals(_adoStatement.GetQuery().GetOriginal()))
				{
					_adoStatement.Close();
					_adoStatement = adoProcess.CreateStatement(connector, 1, cmdText);
					if (_commandTimeout != -1)
					{
						_adoStatement.SetTimeout(_commandTimeout);
					}
				}
				else
				{
					if (_adoStatement.GetConnectionContext() != connector)
                    {
                        _adoStatement.SetConnectionContext(connector);
                    }
				}
			}

			_adoStatement.SetContextVariables(_contextVariables);
		}

		private void InitializeBatch()
		{
			if (_batchOperationMgr == null)
			{
				_batchOperationMgr = _providerexcelConnection.GetConnectionContext().CreateBatchOperationMgr(_adoStatement.GetQuery().GetStatement());
			}
			// The license is checked only when the statement flags have the bit with value 4 set.
			if ((this._adoStatement.GetStatementFlags() & 4) > 0)
			{
				this._providerexcelConnection.ValidateLicense();
			}
		}

		private void InitializeParamMap()
		{
			if (_paramMap == null)
			{
				_paramMap = new Hashtable();
				InitializeStatement();
				if (_adoStatement.GetQuery() != null & _adoStatement.GetQuery().GetStatement() != null)
				{
					var statementParameters = _adoStatement.GetQuery().GetStatement().GetParameterList();
					for (int i = 0; i < statementParameters.Count; i++)
					{
						string statementParameterName = statementParameters.Get(i).GetParameterName();
						if (!AttributeMatcher.IsQuestionMark(statementParameterName))
						{
							// Stored without '@', so callers may pass a name with or without it.
							_paramMap.Add(statementParameterName[0] == '@' ? (statementParameterName.Substring(1)) : statementParameterName, i);
						}
					}
				}
				if (_paramMap != null)
				{
					var size = _paramMap.Count;
					_parameterCollection = new QueryParameterCollection(size);
					for (int i = 0; i < size; i++)
					{
						_parameterCollection.Add(null);
					}
				}
			}
		}

		/// <summary>
		/// Clearing _paramMap makes the next SetParameterValue rebuild the map and check the
		/// statement against the command text again.
		/// </summary>
		private void OnExecuted()
		{
			if (_batchOperationMgr != null)
            {
				_batchOperationMgr.ClearBatch();
			}
			if (_batchOperationMgr is IBatchExecutionControl)
			{
				((IBatchExecutionControl)_batchOperationMgr).SetFirstBatch(true);
			}
			if (_batchGroups != null)
            {
				_batchGroups.Clear();
			}
			_paramMap = null;
		}
	}
}
