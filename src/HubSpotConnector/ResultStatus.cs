namespace HubSpotConnector
{
    /// <summary>
    /// How the rows of a query part come back: filtered by a WHERE part, or a row count.
    /// </summary>
    internal class ResultStatus
    {
        public enum Rp
        {
            Where,
            ROWCOUNT
        }

        public ResultStatus(Rp kind, int count)
        {
            Kind = kind;
            Count = count;
        }

        public Rp Kind { get; }

        public int Count { get; }
    }
}
