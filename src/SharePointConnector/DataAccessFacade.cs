using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The outermost layer of the data-access chain: what the session calls. Before the connection
    /// is opened or tested, and before a statement or metadata call (the session may have been
    /// opened without the chain), it signs in with the AWS credentials authenticator when the
    /// connection needs temporary credentials (MFA, a role to assume): the authenticator's
    /// credential handler runs as an operation on the connection and leaves _accesskey,
    /// _secretkey, _sessiontoken and _expires on it, which the remote sources sign requests with.
    /// </summary>
    internal class DataAccessFacade : ProxyIDataAccess
    {
        private readonly AwsCredentialsAuthenticator authenticator;

        public DataAccessFacade(IDataConnection connection, IDataAccess next, AwsCredentialsAuthenticator authenticator) : base(connection, next)
        {
            this.authenticator = authenticator;
        }

        public override void Connect()
        {
            SignIn();
            base.Connect();
        }

        public override void TestConnection()
        {
            SignIn();
            base.TestConnection();
        }

        public override TableInfo[] GetTables(string catalog, string schema, string table, string[] types)
        {
            SignIn();
            return base.GetTables(catalog, schema, table, types);
        }

        public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
        {
            SignIn();
            return base.GetColumns(catalog, schema, table);
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            SignIn();
            return base.ExecuteQuery(statement, commandParameters, behavior);
        }

        /// <summary>Temporary credentials still valid for more than two minutes are kept.</summary>
        private void SignIn()
        {
            ConnectionContext2 connection = (ConnectionContext2)_connObj;
            if (!authenticator.RequiresTemporaryCredentials(connection) || !AwsCredentialResolver.IsCredentialExpired(connection))
            {
                return;
            }
            JsonNodeBuilder settings = new JsonNodeBuilder();
            DataTypeConverter.J(settings, connection);
            ConnectionContext context = new ConnectionContext(settings);
            context.SetConnProps(settings);
            context.SetObject("connection", connection);
            authenticator.CreateCredentialHandler().Execute(context);
        }
    }
}
