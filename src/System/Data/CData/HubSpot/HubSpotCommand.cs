namespace System.Data.CData.HubSpot
{
    using System;
    using System.Data;
    using System.Data.Common;
    using App.Licensing;
    using EvdeFen.Sql;

    /// <summary>
    /// A statement on a CRM connection, run through the shared statement layer (CommandBase) on
    /// the connection's session; its rows are read through a DataTableReader. It takes no
    /// parameters.
    /// </summary>
    public class HubSpotCommand : ProviderCommandBase
    {
        private HubSpotConnection connection;
        private string commandText;
        /// <summary>
        /// Applied to each statement that Run creates; 60 unless set.
        /// </summary>
        private int timeout = 60;
        /// <summary>
        /// Replaced by every Run. ExecuteDbDataReader reads the alias from the statement that its
        /// own Run just created.
        /// </summary>
        private CommandBase statement;

        public HubSpotCommand(string commandText, HubSpotConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public override string CommandText { get { return commandText; } set { commandText = value; } }

        public override int CommandTimeout { get { return timeout; } set { timeout = value; } }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get { return connection; } set { connection = (HubSpotConnection)value; } }

        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException("Parameters are not supported.");

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        /// <summary>
        /// Only parses the text, without a connection. The result is not kept, and each execute
        /// creates a new statement.
        /// </summary>
        public override void Prepare() => GetSqlParser(commandText);

        protected override DbParameter CreateDbParameter() => throw new NotSupportedException("Parameters are not supported.");

        public override int ExecuteNonQuery()
        {
            IResultSet rs = Run();
            int affected = rs.GetRowsAffected();
            rs.Close();
            return affected;
        }

        public override object ExecuteScalar()
        {
            // Returns null, not DBNull, when there is no row; otherwise the first column of the
            // first row.
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.SingleRow))
                return reader.Read() ? reader.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            IResultSet rs = Run();
            ColumnInfo[] columns = rs.GetMetadata();
            // A null alias names the table "Results".
            DataTable table = new DataTable(statement.GetParsedQuery().GetAlias() ?? "Results");
            // Columns are typed object so each value keeps its own type. A null alias falls back
            // to the column name; an empty one does not.
            foreach (ColumnInfo column in columns) table.Columns.Add(column.GetColumnAlias() ?? column.GetColumnName(), typeof(object));
            // The whole result is buffered, so the result set is closed before the caller reads a
            // row.
            while (rs.Next())
            {
                object[] row = new object[columns.Length];
                // Nulls are stored as DBNull, as DataTable expects.
                for (int i = 0; i < row.Length; i++) row[i] = rs.GetValue(i) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            rs.Close();
            return new DataTableReader(table);
        }

        private IResultSet Run()
        {
            if (connection == null || connection.State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            statement = connection.CreateStatement((int)CommandType, commandText);
            statement.SetCommandTimeout(timeout);
            // Parameters are not supported, so this is always an empty collection.
            return statement.Execute(DeriveParameters());
        }

        internal override SqlParser GetSqlParser(string text) => new CommandBase(null, (int)CommandType, text).GetParsedQuery();

        internal override QueryParameterCollection DeriveParameters() => new QueryParameterCollection();
    }
}
