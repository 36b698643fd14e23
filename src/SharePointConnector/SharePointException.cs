namespace SharePointConnector
{
    /// <summary>
    /// An error a SharePoint operation raises itself (a missing or wrong input), with its SQL state.
    /// </summary>
    internal class SharePointException : ConnectorException
    {
        private readonly string sqlState;

        public SharePointException(string sqlState, string code, string message)
        : base(code, message)
        {
            this.sqlState = sqlState;
        }
    }
}
