namespace MongoDriver
{
    internal sealed class JsonQueryCallExecutor : StatementExecutor
    {
        protected internal JsonQueryCallExecutor(EvdeFen.Sql.IDataConnection connection, MongoSession session, EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.QueryParameterCollection parameters)
            : base(connection, session, statement, parameters)
        {
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            ItemList<string> collections = new ItemList<string>();

            EvdeFen.Sql.SqlValueExpression collectionParameter = Statement.GetParameterList().Get(0);
            collections.Add(collectionParameter.Evaluate().GetValueAsString(""));

            EvdeFen.Sql.SqlValueExpression queryParameter = Statement.GetParameterList().Get(1);
            EvdeFen.Sql.SqlValueExpression optionsParameter = Statement.GetParameterList().Get(2);
            QuerySpec querySpec = new JsonQuerySpec(collections, queryParameter.Evaluate().GetValueAsString("{}"), optionsParameter.Evaluate().GetValueAsString("{}"));
            StatementExecutor executor = new QuerySpecExecutor(Connection, Session, querySpec);
            
            EvdeFen.Sql.IResultSet result = executor.ExecuteQuery();
            return result;
        }
    }
}
