using System;
using System.Collections.Generic;
using System.Data;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// The statement behind a command: its parsed SQL (a stored procedure command is parsed as
	/// EXEC of the named procedure), and its execution on the session's data access.
	/// </summary>
	internal class CommandBase
	{
		protected ProviderConnection connection;
		protected int commandType = (int)CommandType.Text;
		protected string commandText;
		private SqlParser parser;
		private int timeout = 60;
		private int behavior;
		private int fetchDirection;
		private ColumnInfo[] resultMeta;
		private IDataStatement statement;

		internal CommandBase() {
		}

		internal CommandBase(ProviderConnection connection, int commandType, string commandText) {
			this.connection = connection;
			this.commandType = commandType;
			this.commandText = commandText;
		}

		public void SetCommandTimeout(int timeout) {
			this.timeout = timeout;
			if (statement != null)
				statement.SetTimeout(timeout);
		}

		public void SetCommandBehavior(int behavior) {
			this.behavior = behavior;
		}

		public int GetFetchDirection() {
			return fetchDirection;
		}

		public void SetFetchDirection(int direction) {
			fetchDirection = direction;
		}

		public ProviderConnection GetConnection() {
			return connection;
		}

		public void SetConnection(ProviderConnection connection) {
			this.connection = connection;
		}

		/// <summary>
		/// The parsed statement; parsed on first use.
		/// </summary>
		public SqlParser GetParsedQuery() {
			if (parser == null) {
				if (commandText == null || commandText.Trim().Length == 0)
					throw ExceptionTranslator.Translate(500, MessageFormatter.Format("{0} property has not been initialized", new object[] { "CommandText" }));
				if (commandType == (int)CommandType.StoredProcedure) {
					SqlParser exec = SqlParser.Parse("EXEC [" + commandText.Replace("]", "]]") + "]");
					parser = new SqlParser(commandText, exec.GetStatement(), exec.GetStatementType());
				} else {
					parser = SqlParser.Parse(commandText);
				}
				// The steps the session's connection configures (DbOptions.NormalizationOptions); none set runs none.
				IDataConnection configured = connection == null || !(connection.getDataAccess() is ISupportConnection) ? null : ((ISupportConnection)connection.getDataAccess()).GetConnection();
				SqlParser.Normalize(parser, configured, null, configured == null ? null : NormalizationOption.BuildNormalizationOption(configured.GetDbOption(DbOptions.NormalizationOptions) as string[]));
			}
			return parser;
		}

		public void SetParsedQuery(SqlParser parser) {
			this.parser = parser;
		}

		public SqlParser GetSqlParser() {
			return parser;
		}

		public bool IsProcedure() {
			return commandType == (int)CommandType.StoredProcedure || GetParsedQuery().IsStoredProcedure();
		}

		/// <summary>
		/// Bit 2: the connection must be open to run; bit 4: the licence must be validated first.
		/// Every JSON statement reads data, so both are set.
		/// </summary>
		public int Should_Open_Close_Set() {
			return 2 | 4;
		}

		public virtual void Prepare() {
			GetParsedQuery();
		}

		public void Reprepare() {
			Clean();
			Prepare();
		}

		/// <summary>
		/// Runs the statement on the session's data access with the given parameters.
		/// </summary>
		public IResultSet Execute(QueryParameterCollection parameters) {
			IDataAccess dataAccess = connection.getDataAccess();
			if (dataAccess == null)
				throw ExceptionTranslator.Translate(500, "The connection is not open.");
			Clean();
			statement = dataAccess.CreateStatement(new SQLQuery(GetParsedQuery(), commandType));
			statement.SetTimeout(timeout);
			IResultSet rs = dataAccess.ExecuteQuery(statement, Bind(parameters), behavior);
			if (rs != null && connection.MaxRows > 0 && GetParsedQuery().GetSelect() != null)
				rs = FirstRows(rs, connection.MaxRows);
			resultMeta = rs == null ? null : rs.GetMetadata();
			connection.LastResult["Query"] = GetParsedQuery().GetOriginal();
			connection.LastResult["RowsAffected"] = rs == null ? -1 : rs.GetRowsAffected();
			return rs;
		}

		/// <summary>
		/// A copy of the parameters with date/time values as DateTime (TimeSpan for a time).
		/// </summary>
		private static QueryParameterCollection Bind(QueryParameterCollection source) {
			QueryParameterCollection bound = new QueryParameterCollection();
			if (source == null)
				return bound;
			for (int i = 0; i < source.Size(); i++) {
				QueryParameter p = source.Get(i);
				if (p == null)
					continue;
				object value = p.GetOriginalValue();
				DateTimeParameter date = value as DateTimeParameter;
				if (date != null)
					value = date.GetKind() == 2 ? (object)date.Value.TimeOfDay : date.Value;
				bound.Add(new QueryParameter(p.GetName(), p.GetDataType(), p.GetDirection(), value));
			}
			return bound;
		}

		/// <summary>
		/// The first max rows of rs (MaxRows); rs is closed.
		/// </summary>
		private static IResultSet FirstRows(IResultSet rs, int max) {
			List<object[]> rows = new List<object[]>();
			while (rows.Count < max && rs.Next()) {
				object[] row = new object[rs.GetColumnCount()];
				for (int i = 0; i < row.Length; i++)
					row[i] = rs.GetValue(i);
				rows.Add(row);
			}
			ColumnInfo[] metadata = rs.GetMetadata();
			rs.Close();
			return new RowsResultSet(metadata, rows);
		}

		public ColumnInfo[] GetResultMeta() {
			return resultMeta;
		}

		public void Cancel() {
			IDataAccess dataAccess = connection == null ? null : connection.getDataAccess();
			if (dataAccess != null && statement != null)
				dataAccess.CancelQuery(statement);
		}

		/// <summary>
		/// Closes the data statement of the last execution and forgets its result metadata.
		/// </summary>
		public void Clean() {
			if (statement != null) {
				statement.Close();
				statement = null;
			}
			resultMeta = null;
		}
	}
}
