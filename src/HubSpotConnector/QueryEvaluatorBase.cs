using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Decides from a SELECT which of its parts the legacy source does itself: Evaluate checks
    /// the statement, asking IsEligibleForCount for an aggregate, IsSummarizedOrder for each
    /// ORDER BY and CanApplyLimit for the LIMIT; what it refuses stays with the engine, as do the
    /// WHERE and the select list always. d is the connection; C the capability criteria the options
    /// name.
    /// </summary>
    internal abstract class QueryEvaluatorBase : QueryEvaluationBase
    {
        /// <summary>The SQL capabilities the legacy source has: single-table SELECT with WHERE, ORDER BY and LIMIT.</summary>
        public static readonly string[] C = { "SELECT", "WHERE", "ORDER BY", "LIMIT" };

        protected internal IDataConnection d;

        protected internal virtual IQueryEvaluationResult Evaluate(SqlQueryStatement p)
        {
            // The legacy API filters by the values its URLs take, not by every column: the engine
            // filters the rows again.
            RefuseEngineSteps(p);
            if (p.GetCriteria() != null) Refuse(OperationRank.Where, p.GetCriteria());
            foreach (SqlColumn column in p.GetColumns())
                if (column is SqlFormulaColumn && !IsEligibleForCount(column)) Refuse(OperationRank.SelectListItem, column);
            foreach (SqlOrderSpec order in p.GetOrderBy())
                if (!IsSummarizedOrder(order)) Refuse(OperationRank.OrderBy, order);
            if (p.GetLimit() > 0 && !CanApplyLimit(p.GetCriteria())) Refuse(OperationRank.Limit, null);
            return this;
        }

        protected internal virtual bool IsSummarizedOrder(SqlOrderSpec p) => false;

        protected internal virtual bool IsEligibleForCount(SqlExpression p) => false;

        protected internal virtual bool CanApplyLimit(SqlExpression p) => p == null;

        public override IQueryEvaluationResult CanExecute(SQLQuery sqlQuery)
        {
            Start(sqlQuery);
            SqlQueryStatement statement = sqlQuery.GetQuery().GetSelect();
            return statement == null ? this : Evaluate(statement);
        }

        public override IDataConnection GetConnection() => d;

        public override void SetConnection(IDataConnection connection) => d = connection;
    }
}
