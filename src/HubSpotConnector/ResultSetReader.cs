using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Reads the columns of a statement from the current parameter set of a batch: n holds the
    /// statement's columns (SET or INSERT columns, then the columns the WHERE compares), and Value
    /// gives a column's value, from its parameter or from the literal the statement holds.
    /// </summary>
    internal class ResultSetReader
    {
        private readonly IResultSet2 batch;
        private readonly LookupTable<string, SqlExpression> sources = new LookupTable<string, SqlExpression>();
        public readonly SqlCollection<SqlColumn> n = new SqlCollection<SqlColumn>();

        public ResultSetReader(IResultSet2 batch, SqlParser query, IDataConnection connection)
        {
            this.batch = batch;
            SqlStatement statement = query.GetStatement();
            SqlInsertStatement insert = statement as SqlInsertStatement;
            SqlCollection<SqlColumn> columns = statement.GetColumns();
            for (int i = 0; i < columns.Size(); i++)
            {
                SqlExpression value = insert != null && insert.GetValues().Size() > 0 ? insert.GetValues().Get(0)[i] : columns.Get(i).GetValueExpr();
                Add(columns.Get(i), value);
            }
            AddCriteria(statement.GetCriteria());
        }

        /// <summary>For each column of the source rows, the INSERT column its values go to (by the SELECT's columns; "*" or an unnamed one by position).</summary>
        public readonly SqlColumn[] Columns;

        public ResultSetReader(IResultSet2 source, SqlCollection<SqlColumn> selectColumns, SqlCollection<SqlColumn> insertColumns, SqlTable table, HubSpotConnection connection)
        {
            batch = source;
            string[] names = source.GetColumnNames();
            Columns = new SqlColumn[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                int position = i;
                for (int s = 0; s < selectColumns.Size(); s++)
                    if (StringUtil.EqualsIgnoreCase(selectColumns.Get(s).GetColumnName(), names[i])) position = s;
                Columns[i] = position < insertColumns.Size() ? insertColumns.Get(position) : new SqlGeneralColumn(names[i]);
            }
        }

        private void Add(SqlColumn column, SqlExpression value)
        {
            if (column == null || sources.ContainsKey(column.GetColumnName().ToLower())) return;
            n.Add(column);
            sources.Put(column.GetColumnName().ToLower(), value);
        }

        private void AddCriteria(SqlExpression expression)
        {
            SqlCondition condition = expression as SqlCondition;
            if (condition != null)
            {
                AddCriteria(condition.GetLeft());
                AddCriteria(condition.GetRight());
            }
            SqlCriteria criteria = expression as SqlCriteria;
            if (criteria != null && criteria.GetLeft() is SqlColumn) Add((SqlColumn)criteria.GetLeft(), criteria.GetRight());
        }

        /// <summary>The column's value in the current parameter set.</summary>
        internal string Value(string column)
        {
            SqlValueExpression value = sources.Get(column.ToLower()) as SqlValueExpression;
            if (value == null) return null;
            if (value.IsParameter())
            {
                int index = batch.GetColumnIndex(value.GetParameterName());
                if (index >= 0) return batch.GetString(index);
            }
            return value.GetParameterValueAsString();
        }
    }
}
