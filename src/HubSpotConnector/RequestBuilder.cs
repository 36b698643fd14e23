using System;
using System.Text;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Turns one statement on one table into the parts of a REST request. It is set up with
    /// SetStatementType, SetTableName, SetStatement, SetTable, SetColumns, SetPageSize
    /// and SetPageToken; ProcessStatement walks the statement: SELECT columns and ORDER BY are offered through
    /// ApplyProjection and ApplyOrderSpec, WHERE through TryPushWhere, INSERT and UPDATE values
    /// become parameters (Parameters). What is not pushed is kept in PendingOperations for the engine to apply.
    /// GetRequestUrl gives the URL.
    /// </summary>
    internal abstract class RequestBuilder
    {
        protected internal StatementType StatementKind;
        protected internal string PageToken;
        protected internal ColumnCollection Columns = new ColumnCollection();
        protected internal SqlStatement Statement;
        protected internal TableInfo Table;
        protected internal string TableName;
        protected internal LookupTable<string, PropertyValue> Parameters = new LookupTable<string, PropertyValue>();
        protected internal int PageSize = 100;
        protected internal SchemaList<PendingOperation> PendingOperations = new SchemaList<PendingOperation>();
        private bool formatParameters;

        public abstract string GetRequestUrl();

        public void SetStatementType(StatementType type) => StatementKind = type;

        public void SetTableName(string tableName) => TableName = tableName;

        public void SetStatement(SqlStatement statement) => Statement = statement;

        public void SetTable(TableInfo table) => Table = table;

        public void SetColumns(ColumnCollection columns) => Columns = columns;

        public void SetPageSize(int pageSize) => PageSize = pageSize;

        public void SetPageToken(string token) => PageToken = token;

        /// <summary>The parameters the statement gave.</summary>
        public LookupTable<string, PropertyValue> GetParameters() => Parameters;

        /// <summary>With format set, PrepareExecution passes every parameter through FormatParameter.</summary>
        public void SetFormatParameters(bool format) => formatParameters = format;

        /// <summary>Walks the statement into parameters, pushed parts and parts left to the engine.</summary>
        public void ProcessStatement()
        {
            Parameters = new LookupTable<string, PropertyValue>();
            PendingOperations = new SchemaList<PendingOperation>();
            if (StatementKind == StatementType.SELECT)
            {
                SqlQueryStatement query = Statement as SqlQueryStatement;
                ApplyProjection(Statement.GetColumns());
                PushWhere(Statement.GetCriteria());
                if (query != null)
                {
                    foreach (SqlOrderSpec order in query.GetOrderBy())
                        if (!ApplyOrderSpec(order)) PendingOperations.Add(new PendingOperation(order.GetExpr(), OperationRank.OrderBy));
                }
            }
            else if (StatementKind == StatementType.INSERT || StatementKind == StatementType.UPDATE)
            {
                SqlInsertStatement insert = Statement as SqlInsertStatement;
                SqlCollection<SqlColumn> columns = Statement.GetColumns();
                for (int i = 0; i < columns.Size(); i++)
                {
                    SqlExpression value = insert != null && insert.GetValues().Size() > 0 ? insert.GetValues().Get(0)[i] : columns.Get(i).GetValueExpr();
                    SetValue(columns.Get(i).GetColumnName(), value);
                }
                PushWhere(Statement.GetCriteria());
            }
            else
            {
                PushWhere(Statement.GetCriteria());
            }
            PrepareExecution();
        }

        /// <summary>Sets a column's value as a parameter.</summary>
        internal void SetValue(string columnName, SqlExpression value)
        {
            ColumnInfo column = Columns.Find(columnName);
            SqlValue evaluated = value == null ? null : value.Evaluate();
            string text = evaluated == null || evaluated.IsNull() ? null : evaluated.GetValueAsString(null);
            Parameters.Put(columnName.ToLower(), new PropertyValue(columnName, text, ComparisonType.EQUAL, column));
        }

        public virtual void PrepareExecution()
        {
            if (!formatParameters) return;
            IKeyEnumerator keys = Parameters.GetKeyEnumerator();
            while (keys.HasMoreElements()) FormatParameter(Parameters.Get((string)keys.NextElement()));
        }

        public virtual void FormatParameter(PropertyValue value)
        {
        }

        /// <summary>Offers each selected column.</summary>
        public virtual void ApplyProjection(SqlCollection<SqlColumn> cols)
        {
            for (int i = 0; i < cols.Size(); i++)
            {
                if (!(cols.Get(i) is SqlWildcardColumn)) TryPushColumn(cols.Get(i));
            }
        }

        public virtual bool ApplyOrderSpec(SqlOrderSpec order) => false;

        public virtual bool CanPushExpression(SqlExpression expression) => false;

        public virtual bool CanPushFormula(SqlExpression expression) => false;

        public virtual bool TryPushColumn(SqlColumn column) => true;

        /// <summary>Pushes a comparison of a column with a value, else keeps the expression for the engine.</summary>
        public virtual bool TryPushWhere(SqlExpression expr, SchemaList<PropertyValue> urlParams, bool supportsUrlParams)
        {
            SqlCriteria criteria = expr as SqlCriteria;
            ComparisonSide lhs = new ComparisonSide(), rhs = new ComparisonSide();
            if (criteria != null && ColumnMapper.ResolveComparison(criteria, lhs, rhs, Columns, criteria.GetOperator(), "other:internalname")
                && TryPushComparison(criteria.GetOperator(), lhs, rhs, supportsUrlParams, criteria))
                return true;
            PendingOperations.Add(new PendingOperation(expr, OperationRank.Where));
            return false;
        }

        /// <summary>Sets a parameter for an equality with a value; other comparisons are not pushed.</summary>
        public virtual bool TryPushComparison(ComparisonType op, ComparisonSide lhs, ComparisonSide rhs, bool canAddToUrl)
        {
            if (op != ComparisonType.EQUAL || lhs.Column == null) return false;
            Parameters.Put(lhs.Column.GetColumnName().ToLower(), new PropertyValue(lhs.Text, rhs.Text, op, lhs.Column));
            return true;
        }

        public bool TryPushComparison(ComparisonType op, ComparisonSide lhs, ComparisonSide rhs, bool canAddToUrl, SqlCriteria criteria) => TryPushComparison(op, lhs, rhs, canAddToUrl);

        /// <summary>Offers a WHERE expression; true when all of it was pushed.</summary>
        public bool PushWhere(SqlExpression expression)
        {
            if (expression == null) return true;
            return TryPushWhere(expression, new SchemaList<PropertyValue>(), StringUtil.ParseBool(Table?.GetExtraInfo("other:supportsUrlParameters"), false));
        }

        /// <summary>The endpoints joined, each "{Name}" replaced by the parameter of that name (encoded when asked).</summary>
        public static string FillEndpoints(LookupTable<string, PropertyValue> parameters, string[] endpoints, bool encode, bool keepMissing) => FillEndpoints(parameters, endpoints, encode, keepMissing, false, false);

        /// <summary>As FillEndpoints above; with lower set the values are lower case, with required set a missing parameter is an error.</summary>
        public static string FillEndpoints(LookupTable<string, PropertyValue> parameters, string[] endpoints, bool encode, bool keepMissing, bool lower, bool required)
        {
            StringBuilder url = new StringBuilder();
            foreach (string endpoint in endpoints)
            {
                string text = endpoint ?? "";
                int open;
                while ((open = text.IndexOf('{')) >= 0)
                {
                    int close = text.IndexOf('}', open);
                    if (close < 0) break;
                    string name = text.Substring(open + 1, close - open - 1);
                    PropertyValue value = parameters.Get(name.ToLower());
                    string replacement = value == null ? null : value.S();
                    if (replacement == null)
                    {
                        if (required) throw new ConnectorException("500", "A value for " + name + " is required.");
                        if (keepMissing) break;
                        replacement = "";
                    }
                    if (lower) replacement = replacement.ToLower();
                    if (encode) replacement = StringUtil.UrlEncode(replacement);
                    text = text.Substring(0, open) + replacement + text.Substring(close + 1);
                }
                url.Append(text);
            }
            return url.ToString();
        }
    }
}
