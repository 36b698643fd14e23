namespace HubSpotConnector
{
    /// <summary>
    /// The query a query executor plans: GetQuery gives its parsed statement.
    /// </summary>
    internal class QueryContext
    {
        private readonly EvdeFen.Sql.SqlParser query;

        public QueryContext(EvdeFen.Sql.SqlParser query)
        {
            this.query = query;
        }

        public EvdeFen.Sql.SqlParser GetQuery() => query;
    }
}
