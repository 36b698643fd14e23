using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Lets a statement through only when the connection's ProviderPermissions grant it: Read for
    /// a SELECT, Write for INSERT, UPDATE and DELETE, Execute for a stored procedure.
    /// </summary>
    internal class PermissionCheck : ProxyIDataAccess
    {
        public PermissionCheck(IDataConnection conn, IDataAccess next) : base(conn, next)
        {
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            SqlParser query = statement.GetQuery().GetQuery();
            string permission = query.IsStoredProcedure() ? "Execute" : query.GetStatementType() == StatementType.SELECT ? "Read" : "Write";
            ((ConnectionSettings)_connObj).CheckPermissions(permission, query.GetStatementType().ToString());
            return base.ExecuteQuery(statement, commandParameters, behavior);
        }
    }
}
