using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Slices a SELECT on a table whose requests take one key (the slicer, DbOptions.QuerySlicer,
    /// names the key of each such table): "key IN (a, b)" is read as one request per value, with
    /// the value as a parameter, and the rows put together.
    /// </summary>
    internal class QuerySlicer : ProxyIDataAccess
    {
        public QuerySlicer(IDataConnection conn, IDataAccess next) : base(conn, next)
        {
        }

        public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior)
        {
            SqlQueryStatement select = statement.GetQuery().GetQuery().GetSelect();
            string key = select == null ? null : Key(select.GetTableName());
            SqlCriteria keyIn = key == null ? null : FindIn(select.GetCriteria(), key);
            // Without a slicer key for the table, or without a "key IN" reachable through ANDs,
            // the query goes through unchanged.
            if (keyIn == null) return base.ExecuteQuery(statement, commandParameters, behavior);
            ComparisonSide lhs = new ComparisonSide(), rhs = new ComparisonSide();
            ColumnCollection columns = new ColumnCollection(_next.GetColumns(_connObj.GetCatalogName(), _connObj.GetSchemaName(), select.GetTableName()));
            // If the IN list does not resolve against the table's columns, the whole query goes
            // through unchanged rather than being sliced.
            if (!ColumnMapper.ResolveComparison(keyIn, lhs, rhs, columns, ComparisonType.IN, null)) return base.ExecuteQuery(statement, commandParameters, behavior);
            ColumnInfo[] metadata = null;
            List<object[]> rows = new List<object[]>();
            // One request per IN value, in list order. Nothing removes duplicates, so a value
            // listed twice is requested twice and its rows appear twice.
            foreach (string value in rhs.Values)
            {
                // Each slice reads every column by the key alone, with the value bound as @key
                // rather than written into the SQL text.
                SQLQuery one = new SQLQuery(SqlParser.Parse("SELECT * FROM [" + select.GetTableName() + "] WHERE [" + key + "] = @key"), 1);
                QueryParameterCollection parameters = new QueryParameterCollection();
                parameters.Add(new QueryParameter("@key", value));
                IResultSet result = _next.ExecuteQuery(_next.CreateStatement(one), parameters, behavior);
                // Every slice reads the same table, so the metadata of the last slice serves for
                // all rows.
                metadata = result.GetMetadata();
                while (result.Next())
                {
                    object[] row = new object[metadata.Length];
                    for (int i = 0; i < row.Length; i++) row[i] = result.GetValue(i);
                    rows.Add(row);
                }
            }
            // An empty IN list sends no request and yields no columns and no rows.
            return new RowsResultSet(metadata ?? new ColumnInfo[0], rows);
        }

        /// <summary>The key the slicer names for the table, or null.</summary>
        private string Key(string table)
        {
            Type type = _connObj.GetDbOption(DbOptions.QuerySlicer) as Type;
            if (type == null || StringUtil.IsNullOrEmpty(table)) return null;
            // A new map is built and populated on every call.
            FieldMapBase map = (FieldMapBase)Activator.CreateInstance(type, true);
            map.Populate();
            string[] keys = map.s.Get(table.ToLower());
            // Only the first key named for the table is used. The lookup uses the lower-cased
            // table name.
            return keys == null || keys.Length == 0 ? null : keys[0];
        }

        private static SqlCriteria FindIn(SqlExpression expression, string key)
        {
            SqlCondition condition = expression as SqlCondition;
            if (condition != null)
                return condition.GetLogicOp() == SqlLogicalOperator.And ? FindIn(condition.GetLeft(), key) ?? FindIn(condition.GetRight(), key) : null;
            SqlCriteria criteria = expression as SqlCriteria;
            SqlColumn column = criteria == null ? null : criteria.GetLeft() as SqlColumn;
            // The column name is matched without regard to case.
            return column != null && criteria.GetOperator() == ComparisonType.IN && StringUtil.EqualsIgnoreCase(column.GetColumnName(), key) ? criteria : null;
        }
    }
}
