namespace SharePointActions
{
    /// <summary>
    /// The connection an action finds in its "connection" parameter: the connection's settings
    /// (URL, User, Password, OAuthAccessToken, ...) and the operation it is currently doing.
    /// </summary>
    internal class SharePointConnection
    {
        private readonly IDataTable settings;
        private OperationType operationType = OperationType.Query;
        private string operationName = "";

        public SharePointConnection(IDataTable settings)
        {
            this.settings = settings;
        }

        public IDataTable GetConnection()
        {
            return settings;
        }

        public void SetOperationType(OperationType type, string name)
        {
            operationType = type;
            operationName = name;
        }
    }
}
