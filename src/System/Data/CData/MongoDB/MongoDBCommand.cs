using System;
using System.Data.CData.JSON;
using System.Data.Common;
using App.Licensing;
using EvdeFen.Sql;

namespace System.Data.CData.MongoDB
{
	/// <summary>
	/// A statement run on a MongoDB connection; its rows are read through a data reader.
	/// </summary>
	public sealed class MongoDBCommand : ProviderCommandBase
	{
		private readonly JSONParameterCollection parameters = new JSONParameterCollection();

		private MongoDBConnection connection;

		public MongoDBCommand(string commandText, MongoDBConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		public override string CommandText { get; set; }

		public override int CommandTimeout { get; set; }

		public override CommandType CommandType { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		public override bool DesignTimeVisible { get; set; }

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = (MongoDBConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		protected override DbTransaction DbTransaction { get; set; }

		public override void Cancel()
		{
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new JSONParameter();
		}

		/// <summary>
		/// The parsed statement; a shell query is kept as its text, for the engine to read.
		/// </summary>
		internal override SqlParser GetSqlParser(string commandText)
		{
			dgp220t.pR engine = connection.DataConnection.getDataAccess() as dgp220t.pR;
			// When the engine is a pR and calls the text a shell query, the text is not parsed as
			// SQL.
			return engine != null && engine.IsShell(commandText) ? new SqlParser(commandText, null, EvdeFen.Sql.StatementType.OTHER) : SqlParser.Parse(commandText);
		}

		/// <summary>
		/// The command's parameters as the engine takes them, named with their @ sign.
		/// </summary>
		internal override QueryParameterCollection DeriveParameters()
		{
			QueryParameterCollection derived = new QueryParameterCollection();
			foreach (DbParameter parameter in parameters)
			{
				// DBNull parameter values are passed to the engine as null.
				object value = parameter.Value == DBNull.Value ? null : parameter.Value;
				derived.Add(new QueryParameter(parameter.ParameterName, value));
			}
			return derived;
		}

		private IResultSet Run()
		{
			// Runs only on an open connection.
			if (connection == null || connection.State != ConnectionState.Open)
			{
				throw new InvalidOperationException("The connection must be open.");
			}
			CommandBase statement = connection.CreateStatement((int)CommandType, CommandText);
			// A stored procedure is run by name, so its text is not parsed.
			if (CommandType != CommandType.StoredProcedure)
			{
				statement.SetParsedQuery(GetSqlParser(CommandText));
			}
			return statement.Execute(DeriveParameters());
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			JSONDataReader reader = new JSONDataReader(Run(), "", (int)behavior);
			reader.Init();
			// Recorded as the command's active reader.
			ActiveReader = reader;
			return reader;
		}

		public override int ExecuteNonQuery()
		{
			return Run().GetRowsAffected();
		}

		public override object ExecuteScalar()
		{
			IResultSet rows = Run();
			// Returns null, not DBNull, when there is no row or no column.
			return rows.Next() && rows.GetColumnCount() > 0 ? rows.GetValue(0) : null;
		}
	}
}
