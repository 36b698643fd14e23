using System.Linq;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Plans a legacy SELECT: with the table's columns (SetColumns) and the statement (SetStatement, or Evaluate for the
    /// one given before) it finds the endpoint kind (GetEndpointKind: the columns' other:endpoint, else the
    /// table's name), the criteria values (GetCriteria, GetCriteriaMap: "column = value" and "column IN (...)" joined
    /// by AND, names lower case), the ids asked for on the key column (GetIds), the URL (GetUrl: the
    /// kind's URL, each "{name}" filled from the criteria) and whether the URL does all the
    /// filtering (UrlFiltersAll). GetSelectedColumns gives the selected columns, GetSelectedNames/GetExcludedNames the columns named in / excluded
    /// from the select list, ReadsListMemberships whether list memberships are read (SetShowListMemberships: the setting), ReadsFormSubmissions
    /// whether form submissions are, GetModifiedSince the time of a "modified &gt; value" criterion, GetOffset the
    /// "offset" criterion, GetResumeToken the resume token SetResumeToken set, GetSearchBody the body of a search.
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

        public void SetColumns(ColumnCollection tableColumns) => columns = tableColumns ?? new ColumnCollection();

        public void SetShowListMemberships(bool show) => showListMemberships = show;

        public void SetResumeToken(string token) => next = token ?? "";

        public void SetStatement(SqlQueryStatement query)
        {
            statement = query;
            Evaluate();
        }

        public void Evaluate()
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
                if (column is SqlWildcardColumn) { selected = new SchemaList<ColumnInfo>(); selected.AddAll(columns.ToArray()); break; }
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
            criteria.Put(name, rhs.Values.FirstOrDefault());
            criteriaMap.Set(name, rhs.Values.FirstOrDefault());
            if (lhs.Column.GetIsKey()) ids.AddAll(rhs.Values);
            if (op == ComparisonType.IN && !lhs.Column.GetIsKey()) allPushed = false;
        }

        public string GetUrl() => url;

        public EndpointCatalog.EndpointKind GetEndpointKind() => kind;

        public bool UrlFiltersAll() => allPushed;

        public LookupTable<string, string> GetCriteria() => criteria;

        public FormParameters GetCriteriaMap() => criteriaMap;

        public SchemaList<ColumnInfo> GetSelectedColumns() => selected;

        public SchemaList<string> GetIds() => ids;

        public long GetModifiedSince() => since;

        public string GetResumeToken() => next;

        public string GetOffset() => StringUtil.Coalesce(criteria.Get("offset"), "");

        public bool ReadsListMemberships() => showListMemberships && selected.Any(c => StringUtil.StartsWith(c.GetExtraInfo("other:relativexpath"), "/list-memberships", true));

        public bool ReadsFormSubmissions() => selected.Any(c => StringUtil.StartsWith(c.GetExtraInfo("other:relativexpath"), "/form-submissions", true));

        /// <summary>The names of the selected columns.</summary>
        public SchemaList<string> GetSelectedNames()
        {
            SchemaList<string> names = new SchemaList<string>();
            foreach (SqlColumn column in statement.GetColumns()) if (!(column is SqlWildcardColumn)) names.Add(column.GetColumnName());
            return names;
        }

        /// <summary>The table's columns the select list leaves out (none for "*").</summary>
        public SchemaList<string> GetExcludedNames()
        {
            SchemaList<string> names = new SchemaList<string>();
            SchemaList<string> named = GetSelectedNames();
            if (named.Count == 0) return names;
            foreach (ColumnInfo column in columns.ToArray()) if (!named.Contains(column.GetColumnName())) names.Add(column.GetColumnName());
            return names;
        }

        /// <summary>The body of a search: the criteria as filters.</summary>
        public string GetSearchBody()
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
