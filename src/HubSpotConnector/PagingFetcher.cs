using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Runs one page of a starter (Xg); a page the API refuses for its rate limit (an error whose
    /// text names RATE_LIMIT) is asked for again after the wait the connection's RetryWaitTime
    /// gives (milliseconds, default 1000), up to its RetryCount (default 3).
    /// </summary>
    internal class PagingFetcher
    {
        private readonly IDataConnection connection;
        private readonly IRequestStarter starter;

        public PagingFetcher(IDataConnection connection, IRequestStarter starter)
        {
            this.connection = connection;
            this.starter = starter;
        }

        public void Xg()
        {
            int retries = StringUtil.ParseInt(connection.GetConnectionProperty("RetryCount"), 3);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    starter.FetchPage();
                    return;
                }
                catch (ConnectorException e) when (attempt < retries && e.Message.Contains("RATE_LIMIT"))
                {
                    System.Threading.Thread.Sleep(StringUtil.ParseInt(connection.GetConnectionProperty("RetryWaitTime"), 1000));
                }
            }
        }
    }
}
