using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// Retry settings of a connection: the wait before the first retry (RetryWaitTime, 2000 ms when
    /// unset or not a number) and the number of attempts (MaximumRequestRetries, 4 when unset).
    /// </summary>
    internal static class RetrySettings
    {
        public static int GetRetryWaitTime(IDataConnection connection)
        {
            int configured = AttributeMatcher.ParseInt(connection.GetConnectionProperty("RetryWaitTime"), -1);
            return configured > -1 ? configured : 2000;
        }

        public static int GetMaximumRequestRetries(IDataConnection connection)
        {
            int configured = AttributeMatcher.ParseInt(connection.GetConnectionProperty("MaximumRequestRetries"), -1);
            return configured > -1 ? configured : 4;
        }
    }
}
