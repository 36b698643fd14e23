using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// A statement of the connector's data access: its query, parameters and settings.
    /// </summary>
    internal class ApiStatement : IDataStatement
    {
        private readonly IDataConnection connection;
        private SQLQuery query;
        /// <summary>
        /// Starts as an empty collection, so GetQueryParameters returns a collection, not null,
        /// until SetQueryParameters is given null.
        /// </summary>
        private QueryParameterCollection parameters = new QueryParameterCollection();
        private int timeout;
        private bool passThrough;
        private bool disableThreading;

        public ApiStatement(IDataConnection connection, SQLQuery query)
        {
            this.connection = connection;
            this.query = query;
        }

        public IDataConnection GetConnection() => connection;
        /// <summary>
        /// Null while no query is set, rather than throwing.
        /// </summary>
        public string GetUserStatementId() => query?.GetQueryId();
        public int GetTimeout() => timeout;
        public void SetTimeout(int value) => timeout = value;
        public bool GetQueryPassThrough() => passThrough;
        public void SetQueryPassThrough(bool value) => passThrough = value;
        public SQLQuery GetQuery() => query;
        public void SetQuery(SQLQuery value) => query = value;
        public QueryParameterCollection GetQueryParameters() => parameters;
        public void SetQueryParameters(QueryParameterCollection value) => parameters = value;
        /// <summary>
        /// The statement holds no resources of its own, so closing it does nothing and leaves the
        /// connection open.
        /// </summary>
        public void Close() { }
        public void SetDisableThreading(bool value) => disableThreading = value;
        public bool GetDisableThreading() => disableThreading;
    }
}
