using System.Diagnostics;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The layer of the data-access chain (enhanced-query chain only) that hands the command's
    /// parameters to the statement before the next layer runs it. alb and ale switch on the join
    /// engine's detailed logs, which U writes.
    /// </summary>
    internal class ParameterDataAccess : ProxyIDataAccess
    {
        public static bool alb;
        public static bool ale;

        public ParameterDataAccess(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
        }

        public static void U(string message)
        {
            Trace.WriteLine(message);
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            if (commandParameters != null) statement.SetQueryParameters(commandParameters);
            return _next.ExecuteQuery(statement, commandParameters, behavior);
        }
    }
}
