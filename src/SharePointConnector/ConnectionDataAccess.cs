using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The layer of the data-access chain that connects the session before the first statement
    /// or metadata call when it is not open yet.
    /// </summary>
    internal class ConnectionDataAccess : ProxyIDataAccess
    {
        public ConnectionDataAccess(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
        }

        private void EnsureOpen()
        {
            ConnectionContext2 session = _connObj as ConnectionContext2;
            if (session != null && !session.IsOpen()) _next.Connect();
        }

        public override TableInfo[] GetTables(string catalog, string schema, string table, string[] types)
        {
            EnsureOpen();
            return _next.GetTables(catalog, schema, table, types);
        }

        public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
        {
            EnsureOpen();
            return _next.GetColumns(catalog, schema, table);
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            EnsureOpen();
            return _next.ExecuteQuery(statement, commandParameters, behavior);
        }
    }
}
