using System;
using System.Text;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Turns one statement on one table into the parts of a REST request. It is set up with
    /// C (statement type), y (table name), D (statement), n (table), t (columns), a (page size)
    /// and W (page token); m walks the statement: SELECT columns and ORDER BY are offered through
    /// ApplyProjection and ApplyOrderSpec, WHERE through TryPushWhere, INSERT and UPDATE values
    /// become parameters (dgi). What is not pushed is kept in dgl for the engine to apply.
    /// k gives the URL (GetRequestUrl).
    /// </summary>
    internal abstract class RequestBuilder
    {
        protected internal StatementType f;
        protected internal string M;
        protected internal ColumnCollection dge = new ColumnCollection();
        protected internal SqlStatement dgf;
        protected internal TableInfo dgg;
        protected internal string dgh;
        protected internal LookupTable<string, PropertyValue> dgi = new LookupTable<string, PropertyValue>();
        protected internal int dgk = 100;
        protected internal SchemaList<PendingOperation> dgl = new SchemaList<PendingOperation>();
        private bool formatParameters;

        public abstract string GetRequestUrl();

        public void C(StatementType type) => f = type;

        public void y(string tableName) => dgh = tableName;

        public void D(SqlStatement statement) => dgf = statement;

        public void n(TableInfo table) => dgg = table;

        public void t(ColumnCollection columns) => dge = columns;

        public void a(int pageSize) => dgk = pageSize;

        public void W(string token) => M = token;

        public string k() => GetRequestUrl();

        /// <summary>The parameters the statement gave.</summary>
        public LookupTable<string, PropertyValue> L() => dgi;

        /// <summary>With format set, PrepareExecution passes every parameter through FormatParameter.</summary>
        public void U(bool format) => formatParameters = format;

        /// <summary>Walks the statement into parameters, pushed parts and parts left to the engine.</summary>
        public void m()
        {
            dgi = new LookupTable<string, PropertyValue>();
            dgl = new SchemaList<PendingOperation>();
            if (f == StatementType.SELECT)
            {
                SqlQueryStatement query = dgf as SqlQueryStatement;
                ApplyProjection(dgf.GetColumns());
                EA(dgf.GetCriteria());
                if (query != null)
                {
                    foreach (SqlOrderSpec order in query.GetOrderBy())
                        if (!Eg(order)) dgl.Add(new PendingOperation(order.GetExpr(), OperationRank.OrderBy));
                }
            }
            else if (f == StatementType.INSERT || f == StatementType.UPDATE)
            {
                SqlInsertStatement insert = dgf as SqlInsertStatement;
                SqlCollection<SqlColumn> columns = dgf.GetColumns();
                for (int i = 0; i < columns.Size(); i++)
                {
                    SqlExpression value = insert != null && insert.GetValues().Size() > 0 ? insert.GetValues().Get(0)[i] : columns.Get(i).GetValueExpr();
                    SetValue(columns.Get(i).GetColumnName(), value);
                }
                EA(dgf.GetCriteria());
            }
            else
            {
                EA(dgf.GetCriteria());
            }
            PrepareExecution();
        }

        /// <summary>Sets a column's value as a parameter.</summary>
        internal void SetValue(string columnName, SqlExpression value)
        {
            ColumnInfo column = dge.Find(columnName);
            SqlValue evaluated = value == null ? null : value.Evaluate();
            string text = evaluated == null || evaluated.IsNull() ? null : evaluated.GetValueAsString(null);
            dgi.L(columnName.ToLower(), new PropertyValue(columnName, text, ComparisonType.EQUAL, column));
        }

        public virtual void PrepareExecution()
        {
            if (!formatParameters) return;
            IKeyEnumerator keys = dgi.n();
            while (keys.HasMoreElements()) FormatParameter(dgi.i((string)keys.NextElement()));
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
            if (criteria != null && ColumnMapper.ResolveComparison(criteria, lhs, rhs, dge, criteria.GetOperator(), "other:internalname")
                && i(criteria.GetOperator(), lhs, rhs, supportsUrlParams, criteria))
                return true;
            dgl.Add(new PendingOperation(expr, OperationRank.Where));
            return false;
        }

        /// <summary>Sets a parameter for an equality with a value; other comparisons are not pushed.</summary>
        public virtual bool TryPushComparison(ComparisonType op, ComparisonSide lhs, ComparisonSide rhs, bool canAddToUrl)
        {
            if (op != ComparisonType.EQUAL || lhs.Column == null) return false;
            dgi.L(lhs.Column.GetColumnName().ToLower(), new PropertyValue(lhs.Text, rhs.Text, op, lhs.Column));
            return true;
        }

        public bool i(ComparisonType op, ComparisonSide lhs, ComparisonSide rhs, bool canAddToUrl, SqlCriteria criteria) => TryPushComparison(op, lhs, rhs, canAddToUrl);

        /// <summary>Offers a WHERE expression; true when all of it was pushed.</summary>
        public bool EA(SqlExpression expression)
        {
            if (expression == null) return true;
            return TryPushWhere(expression, new SchemaList<PropertyValue>(), StringUtil.ParseBool(dgg?.GetExtraInfo("other:supportsUrlParameters"), false));
        }

        public bool Eg(SqlOrderSpec order) => ApplyOrderSpec(order);

        /// <summary>The endpoints joined, each "{Name}" replaced by the parameter of that name (encoded when asked).</summary>
        public static string b(LookupTable<string, PropertyValue> parameters, string[] endpoints, bool encode, bool keepMissing) => x(parameters, endpoints, encode, keepMissing, false, false);

        /// <summary>As b; with lower set the values are lower case, with required set a missing parameter is an error.</summary>
        public static string x(LookupTable<string, PropertyValue> parameters, string[] endpoints, bool encode, bool keepMissing, bool lower, bool required)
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
                    PropertyValue value = parameters.i(name.ToLower());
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
