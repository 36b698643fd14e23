using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The layer of the data-access chain that gives a statement without a timeout the
    /// connection's Timeout (seconds) before the next layer runs it.
    /// </summary>
    internal class CommandDataAccess : ProxyIDataAccess
    {
        public CommandDataAccess(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            if (statement.GetTimeout() <= 0)
            {
                statement.SetTimeout(AttributeMatcher.ParseInt(_connObj.GetConnectionProperty("Timeout"), 0));
            }
            return _next.ExecuteQuery(statement, commandParameters, behavior);
        }
    }
}
