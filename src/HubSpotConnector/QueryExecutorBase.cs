using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Decides which parts of a SELECT the source does itself. CanExecute sets QueryContext and the
    /// main table's columns j, has Execute build the request B (an error there goes to Q and leaves
    /// all to the engine), sets B to the statement and its table, then offers the WHERE
    /// (PushExpression), each ORDER BY (CanPushOrder) and the statement (ApplyQueryStatement); what
    /// is refused, and the limit and offset after it, stays with the engine. l is the connection,
    /// k records a row-count tip, v the result kind.
    /// </summary>
    internal abstract class QueryExecutorBase : QueryEvaluationBase
    {
        protected internal IDataConnection l;
        protected internal RequestBuilder B;
        protected internal ConnectorException Q;
        protected internal ColumnCollection j = new ColumnCollection();
        protected internal QueryContext QueryContext;

        public abstract void Execute();

        protected internal virtual bool PushExpression(SqlExpression expression) => CanPushFilter(expression);

        protected internal virtual bool CanPushFilter(SqlExpression expression) => false;

        protected internal virtual bool CanPushOrder(SqlOrderSpec orderSpec) => false;

        protected internal virtual void ApplyQueryStatement(SqlQueryStatement statement)
        {
        }

        protected internal void k(object key, ResultStatus status) => tips.Put(key, status);

        protected internal void v(ResultInfo result) => info = result;

        public override IQueryEvaluationResult CanExecute(SQLQuery sqlQuery)
        {
            Start(sqlQuery);
            QueryContext = new QueryContext(sqlQuery.GetQuery());
            Q = null;
            SqlQueryStatement statement = sqlQuery.GetQuery().GetSelect();
            if (statement == null) return this;
            RefuseEngineSteps(statement);
            try
            {
                j = ColumnMapper.GetTableColumns(l, l.GetCatalogName(), l.GetSchemaName(), statement.GetTableName());
                Execute();
            }
            catch (ConnectorException e)
            {
                Q = e;
            }
            if (Q != null)
            {
                info = ResultInfo.None;
                Refuse(OperationRank.Where, statement.GetCriteria());
                Refuse(OperationRank.OrderBy, null);
                return this;
            }
            B.SetStatementType(StatementType.SELECT);
            B.SetTableName(statement.GetTableName());
            B.SetStatement(statement);
            if (statement.GetCriteria() != null && !PushExpression(statement.GetCriteria())) Refuse(OperationRank.Where, statement.GetCriteria());
            foreach (SqlOrderSpec order in statement.GetOrderBy())
                if (!CanPushOrder(order)) Refuse(OperationRank.OrderBy, order);
            ApplyQueryStatement(statement);
            return this;
        }

        public override IDataConnection GetConnection() => l;

        public override void SetConnection(IDataConnection connection) => l = connection;
    }
}
