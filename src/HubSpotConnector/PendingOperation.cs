using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// A part of the query left for the engine to apply to the rows: an expression and the
    /// clause it belongs to.
    /// </summary>
    internal class PendingOperation
    {
        public PendingOperation(SqlExpression expression, OperationRank rank)
        {
            Expression = expression;
            Rank = rank;
        }

        public SqlExpression Expression { get; }

        public OperationRank Rank { get; }
    }
}
