using System.Text;
using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// Turns the parts of a parsed statement into the attribute values a workbook command reads:
    /// the table name, the filter (as SQL condition text), the sort and the row limit.
    /// </summary>
    internal class QueryFormatter
    {
        public string GetTableName(SqlStatement statement)
        {
            SqlTable table = statement.GetTable();
            return table == null ? null : table.GetName();
        }

        /// <summary>The WHERE condition of the statement as SQL text, or null without one.</summary>
        public string BuildCriteria(SqlStatement statement, ColumnInfoList columns, bool quoteNames)
        {
            SqlConditionNode criteria = statement.GetCriteria();
            return criteria == null ? null : criteria.ToString();
        }

        /// <summary>"col [DESC], ..." for the ORDER BY of a query, or null without one.</summary>
        public string BuildOrderBy(SqlStatement statement, bool quoteNames)
        {
            SqlQueryStatement query = statement as SqlQueryStatement;
            if (query == null || query.GetOrderBy() == null || query.GetOrderBy().Size() == 0) return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < query.GetOrderBy().Size(); i++)
            {
                SqlOrderSpec spec = query.GetOrderBy().Get(i);
                if (i > 0) sb.Append(',');
                string name = spec.GetResolvedColumnName();
                sb.Append(quoteNames ? "[" + name + "]" : name);
                if (spec.GetOrder() == SortOrder.Desc) sb.Append(" DESC");
            }
            return sb.ToString();
        }

        /// <summary>The row limit of a query as text, or null without one.</summary>
        public string BuildLimit(SqlStatement statement)
        {
            SqlQueryStatement query = statement as SqlQueryStatement;
            if (query == null || query.GetLimit() < 0) return null;
            return query.GetLimit().ToString();
        }
    }
}
