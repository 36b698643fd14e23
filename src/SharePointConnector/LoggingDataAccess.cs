using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The layer of the data-access chain that logs each statement (level 2, with its parameters'
    /// count) on the connection's logger before the next layer runs it.
    /// </summary>
    internal class LoggingDataAccess : ProxyIDataAccess
    {
        public LoggingDataAccess(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            ILogger logger = _connObj.GetLogger();
            if (logger != null)
            {
                SqlParser query = statement.GetQuery() == null ? null : statement.GetQuery().GetQuery();
                logger.Log(2, LogModules.Dj, "Executing query: " + (query == null ? "" : query.GetOriginal()) + " (" + (commandParameters == null ? 0 : commandParameters.Count) + " parameters)");
            }
            return _next.ExecuteQuery(statement, commandParameters, behavior);
        }
    }
}
