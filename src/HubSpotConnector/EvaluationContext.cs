using System.Linq;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Plans a legacy SELECT: with the table's columns (i or j) and the statement (m, or n for the
    /// one given before) it finds the endpoint kind (ss: the columns' other:endpoint, else the
    /// table's name), the criteria values (sc, sm: "column = value" and "column IN (...)" joined
    /// by AND, names lower case), the ids asked for on the key column (m()), the URL (e: the
    /// kind's URL, each "{name}" filled from the criteria) and whether the URL does all the
    /// filtering (G). sX gives the selected columns, i()/b() the columns named in / excluded
    /// from the select list, j() whether list memberships are read (D(bool): the setting), D()
    /// whether form submissions are, sQ the time of a "modified &gt; value" criterion, L the
    /// "offset" criterion, sp the resume token G(string) set, sn the body of a search.
    /// </summary>
    internal class EvaluationContext
    {
        private ColumnCollection columns = new ColumnCollection();
        internal SqlQueryStatement statement;
        private bool showListMemberships = true;
        private string next = "";
        private EndpointCatalog.EndpointKind kind = EndpointCatalog.EndpointKind.None;
        private LookupTable<string, string> criteria = new LookupTable<string, string>();
        private FormParameters criteriaMap = new FormParameters();
        private SchemaList<string> ids = new SchemaList<string>();
        private SchemaList<ColumnInfo> selected = new SchemaList<ColumnInfo>();
        private bool allPushed = true;
        private long since;
        private string url = "";

        public void i(ColumnCollection tableColumns) => columns = tableColumns ?? new ColumnCollection();

        public void j(ColumnCollection tableColumns) => i(tableColumns);

        public void D(bool show) => showListMemberships = show;

        public void G(string token) => next = token ?? "";

        public void m(SqlQueryStatement query)
        {
            statement = query;
            n();
        }

        public void n()
        {
            criteria = new LookupTable<string, string>();
            criteriaMap = new FormParameters();
            ids = new SchemaList<string>();
            allPushed = true;
            since = 0;
            string endpoint = columns.GetCount() > 0 ? columns.Get(0).GetExtraInfo("other:endpoint") : null;
            if (!System.Enum.TryParse(StringUtil.Coalesce(endpoint, statement.GetTableName()), true, out kind)) kind = EndpointCatalog.EndpointKind.None;
            Read(statement.GetCriteria());
            selected = new SchemaList<ColumnInfo>();
            foreach (SqlColumn column in statement.GetColumns())
            {
                if (column is SqlWildcardColumn) { selected = new SchemaList<ColumnInfo>(); selected.f(columns.ToArray()); break; }
                ColumnInfo info = columns.Find(column.GetColumnName());
                if (info != null && !selected.Contains(info)) selected.Add(info);
            }
            url = EndpointCatalog.GetReadUrl(kind);
            foreach (string name in criteria.Keys()) url = url.Replace("{" + name + "}", StringUtil.UrlEncode(criteria.Get(name)));
            if (url.Contains("{")) allPushed = false;
        }

        /// <summary>Takes the comparisons joined by AND; any other part is left for the engine.</summary>
        private void Read(SqlExpression expression)
        {
            if (expression == null) return;
            SqlCondition condition = expression as SqlCondition;
            if (condition != null && condition.GetLogicOp() == SqlLogicalOperator.And)
            {
                Read(condition.GetLeft());
                Read(condition.GetRight());
                return;
            }
            SqlCriteria comparison = expression as SqlCriteria;
            ComparisonSide lhs = new ComparisonSide(), rhs = new ComparisonSide();
            if (comparison == null || !ColumnMapper.ResolveComparison(comparison, lhs, rhs, columns, comparison.GetOperator(), null))
            {
                allPushed = false;
                return;
            }
            string name = lhs.Column.GetColumnName().ToLower();
            ComparisonType op = comparison.GetOperator();
            if ((op == ComparisonType.BIGGER || op == ComparisonType.BIGGER_EQUAL) && StringUtil.StartsWith(name, "last", true) && name.Contains("modified"))
            {
                DateTimeParser time = DateTimeParser.Parse(rhs.Text);
                since = time == null ? 0 : (long)(time.Value.ToUniversalTime() - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds;
                allPushed = false;
                return;
            }
            if (op != ComparisonType.EQUAL && op != ComparisonType.IN)
            {
                allPushed = false;
                return;
            }
            criteria.L(name, rhs.Values.FirstOrDefault());
            criteriaMap.Set(name, rhs.Values.FirstOrDefault());
            if (lhs.Column.GetIsKey()) ids.f(rhs.Values);
            if (op == ComparisonType.IN && !lhs.Column.GetIsKey()) allPushed = false;
        }

        public string e() => url;

        public EndpointCatalog.EndpointKind ss() => kind;

        public bool G() => allPushed;

        public LookupTable<string, string> sc() => criteria;

        public FormParameters sm() => criteriaMap;

        public SchemaList<ColumnInfo> sX() => selected;

        public SchemaList<string> m() => ids;

        public long sQ() => since;

        public string sp() => next;

        public string L() => StringUtil.Coalesce(criteria.i("offset"), "");

        public bool j() => showListMemberships && selected.Any(c => StringUtil.StartsWith(c.GetExtraInfo("other:relativexpath"), "/list-memberships", true));

        public bool D() => selected.Any(c => StringUtil.StartsWith(c.GetExtraInfo("other:relativexpath"), "/form-submissions", true));

        /// <summary>The names of the selected columns.</summary>
        public SchemaList<string> i()
        {
            SchemaList<string> names = new SchemaList<string>();
            foreach (SqlColumn column in statement.GetColumns()) if (!(column is SqlWildcardColumn)) names.Add(column.GetColumnName());
            return names;
        }

        /// <summary>The table's columns the select list leaves out (none for "*").</summary>
        public SchemaList<string> b()
        {
            SchemaList<string> names = new SchemaList<string>();
            SchemaList<string> named = i();
            if (named.Count == 0) return names;
            foreach (ColumnInfo column in columns.ToArray()) if (!named.Contains(column.GetColumnName())) names.Add(column.GetColumnName());
            return names;
        }

        /// <summary>The body of a search: the criteria as filters.</summary>
        public string sn()
        {
            PayloadBuilder body = new PayloadBuilder();
            int index = 1;
            foreach (string name in criteria.Keys())
            {
                body.k("/json/filters[" + index + "]/propertyName", name, ParamSource<ValueKind>.W);
                body.k("/json/filters[" + index + "]/value", criteria.Get(name), ParamSource<ValueKind>.W);
                index++;
            }
            return body.ToString();
        }
    }
}
