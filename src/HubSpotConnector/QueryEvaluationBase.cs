using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// What both query evaluations of the connector (the legacy QueryEvaluatorBase and the v3
    /// QueryExecutorBase) keep of one SELECT: the query, the result kind, the parts refused to the
    /// engine and the row-count tips; CanExecute starts them with Start and records with Refuse.
    /// </summary>
    internal abstract class QueryEvaluationBase : IQueryEvaluation, IQueryEvaluationResult
    {
        private SQLQuery query;
        protected ResultInfo info;
        protected LookupTable<OperationRank, SchemaList<object>> unsupported;
        protected LookupTable<object, object> tips;

        public abstract IQueryEvaluationResult CanExecute(SQLQuery sqlQuery);

        public abstract IDataConnection GetConnection();

        public abstract void SetConnection(IDataConnection connection);

        protected void Start(SQLQuery sqlQuery)
        {
            query = sqlQuery;
            info = ResultInfo.Complete;
            unsupported = new LookupTable<OperationRank, SchemaList<object>>();
            tips = new LookupTable<object, object>();
        }

        /// <summary>
        /// The steps no source here does: the select list (the rows come with all the table's
        /// columns), DISTINCT, GROUP BY and functions, after which no limit can be pushed, and
        /// OFFSET (a source reads the rows up to OFFSET + LIMIT and the engine skips).
        /// </summary>
        protected void RefuseEngineSteps(SqlQueryStatement statement)
        {
            info = ResultInfo.Partial;
            unsupported.Put(OperationRank.SelectListItem, new SchemaList<object>());
            bool formula = false;
            foreach (SqlColumn column in statement.GetColumns()) formula |= column is SqlFormulaColumn;
            if (!formula && !statement.IsDistinct() && statement.GetGroupBy().Size() == 0 && statement.GetOffset() <= 0) return;
            foreach (OperationRank rank in new[] { OperationRank.Grouping, OperationRank.Limit, OperationRank.Offset })
                unsupported.Put(rank, new SchemaList<object>());
        }

        protected void Refuse(OperationRank rank, object element)
        {
            if (info == ResultInfo.Complete) info = ResultInfo.Partial;
            foreach (OperationRank part in new[] { rank, OperationRank.Limit, OperationRank.Offset })
                if (!unsupported.ContainsKey(part)) unsupported.Put(part, new SchemaList<object>());
            unsupported.Get(rank).Add(element);
        }

        public IQueryEvaluationResult CanExecuteCUD(SQLQuery sqlQuery) => CanExecute(sqlQuery);

        public ResultInfo GetResultInfo() => info;

        public SQLQuery GetExecutableQuery() => query;

        public SchemaList<object> GetUnsupportedElements()
        {
            SchemaList<object> elements = new SchemaList<object>();
            foreach (OperationRank rank in unsupported.Keys()) foreach (object element in unsupported.Get(rank)) elements.Add(element);
            return elements;
        }

        public LookupTable<OperationRank, SchemaList<object>> GetUnsupportedOperations() => unsupported;

        public LookupTable<object, object> GetExecutionTips() => tips;
    }
}
