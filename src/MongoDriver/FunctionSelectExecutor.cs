using System.Collections.Generic;
using System.Linq;
using dgp220t;
using EvdeFen.Sql;

namespace MongoDriver
{
    /// <summary>
    /// A SELECT whose list holds scalar functions: the source handler fetches the fields they read
    /// with the statement's WHERE, ORDER BY and LIMIT, and the functions are evaluated on each row.
    /// </summary>
    internal sealed class FunctionSelectExecutor : StatementHandler
    {
        private static readonly OperationRank[] DoneBySource = { OperationRank.Where, OperationRank.OrderBy, OperationRank.Limit, OperationRank.Offset };

        private readonly StatementHandler source;

        public FunctionSelectExecutor(IDataConnection connection, ServerConnection session, SqlStatement statement, StatementHandler source)
            : base(connection, session, statement, new QueryParameterCollection())
        {
            this.source = source;
        }

        protected internal override IResultSet DG()
        {
            return QueryProcessor.Execute((SqlQueryStatement)b, source.DG(), L, DoneBySource, null);
        }

        /// <summary>
        /// The fields the expressions read, each once.
        /// </summary>
        public static SqlCollection<SqlColumn> Fields(IEnumerable<SqlExpression> expressions, SqlCollection<SqlColumn> fields)
        {
            new FieldCollector(expressions, fields);
            return fields;
        }

        private sealed class FieldCollector : SqlModifier
        {
            private readonly SqlCollection<SqlColumn> fields;

            public FieldCollector(IEnumerable<SqlExpression> expressions, SqlCollection<SqlColumn> fields)
            {
                this.fields = fields;
                foreach (SqlExpression expression in expressions)
                {
                    Visit(expression);
                }
            }

            protected override SqlColumn Visit(SqlColumn column)
            {
                if (column is SqlGeneralColumn && !fields.Any(field => field.GetColumnName() == column.GetColumnName()))
                {
                    fields.Add(new SqlGeneralColumn(column.GetColumnName()));
                }
                return base.Visit(column);
            }
        }
    }
}
