using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The SQL engine in front of the legacy API: what the layers below do not do of a query
    /// (as QueryEvaluator tells) it does over their rows.
    /// </summary>
    internal class LegacySqlDataAccess : SqlDataAccess
    {
        public LegacySqlDataAccess(IDataConnection conn, IDataAccess next) : base(conn, next)
        {
        }
    }
}
