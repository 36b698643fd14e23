using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HubSpotConnector
{
    /// <summary>
    /// Base of the operation handlers. LoadSettings takes in the settings a handler runs with: Context the
    /// settings (output goes there), Parameters a copy of their input values (the request's settings are
    /// added to it), DataConnection the connection, Query the parsed statement and TableName the table name. The legacy
    /// handlers call the same under other names (ObjectImportRequestBuilder: Prepare).
    /// </summary>
    internal class ConnectorBase
    {
        protected internal IConnectionSettings Context;
        protected internal IResponse Parameters;
        protected internal ConnectionSettings DataConnection;
        protected internal EvdeFen.Sql.SqlParser Query;
        protected internal string TableName;
        /// <summary>The request URL.</summary>
        protected internal string RequestUrl;
        /// <summary>The request options.</summary>
        protected internal HttpClientRequest RequestOptions = new HttpClientRequest();
        protected internal RequestExecutor Executor;

        // For the legacy handlers (ListRequestBuilder): LoadTable reads the table (TableDefinition) and
        // its columns (TableColumns; none for a stored procedure), StartPlan starts the plan of the statement (Plan), PlanUrl is its URL.
        protected internal EvdeFen.Sql.TableInfo TableDefinition;
        protected internal ColumnCollection TableColumns;
        protected internal EvaluationContext Plan;
        protected internal string PlanUrl;

        protected void LoadTable()
        {
            TableDefinition = ColumnMapper.FindTable(DataConnection, DataConnection.GetCatalogName(), DataConnection.GetSchemaName(), TableName, false, false);
            TableColumns = TableDefinition == null ? new ColumnCollection() : ColumnMapper.GetTableColumns(DataConnection, TableName);
        }

        protected void StartPlan()
        {
            Plan = new EvaluationContext();
            Plan.statement = Query.GetSelect();
        }

        // The same under the names of ObjectImportRequestBuilder: Prepare takes the settings in,
        // Initialize starts the operation, ParseStatement reads its INSERT; Results the rows of
        // the answer.
        protected internal string Url;
        protected internal string RequestMethod = "POST";
        protected internal EvdeFen.Sql.SqlInsertStatement InsertStatement;
        protected internal HubSpotConnection Connection;
        protected internal SchemaList<IResponse> Results = new SchemaList<IResponse>();

        protected void Prepare(IConnectionSettings d) => LoadSettings(d);

        protected void Initialize()
        {
            Connection = new HubSpotConnection(DataConnection);
            Results = new SchemaList<IResponse>();
        }

        protected void ParseStatement()
        {
            InsertStatement = Query.GetInsert();
            if (InsertStatement == null) throw new ConnectorException("500", "An INSERT statement is expected.");
        }

        /// <summary>The value the INSERT gives the column (null when it gives none).</summary>
        protected string GetInsertValue(string column)
        {
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = InsertStatement.GetColumns();
            for (int i = 0; i < columns.Size(); i++)
            {
                if (!StringUtil.EqualsIgnoreCase(columns.Get(i).GetColumnName(), column)) continue;
                EvdeFen.Sql.SqlExpression value = InsertStatement.GetValues().Size() > 0 ? InsertStatement.GetValues().Get(0)[i] : columns.Get(i).GetValueExpr();
                EvdeFen.Sql.SqlValue evaluated = value == null ? null : value.Evaluate();
                return evaluated == null || evaluated.IsNull() ? null : evaluated.GetValueAsString(null);
            }
            return null;
        }

        /// <summary>The INSERT's values as a JSON object, each at its column's other:xpath (else its name), typed by the column.</summary>
        protected string BuildJsonBody() => BuildJsonBody(new PayloadBuilder());

        protected string BuildJsonBody(PayloadBuilder body)
        {
            ColumnCollection columns = ColumnMapper.GetColumnCollection(Context, TableName);
            foreach (EvdeFen.Sql.SqlColumn column in InsertStatement.GetColumns())
            {
                EvdeFen.Sql.ColumnInfo info = columns.Find(column.GetColumnName());
                string value = GetInsertValue(column.GetColumnName());
                if (value == null) continue;
                body.Set("/json/" + StringUtil.Coalesce(info?.GetExtraInfo("other:xpath"), column.GetColumnName()).TrimStart('/'), value, Kind(info));
            }
            return body.ToString();
        }

        /// <summary>{"properties": [{name: property, value: value}, ...]} of the INSERT's values.</summary>
        protected string BuildPropertyBody(string table, string nameKey, string valueKey) => "{\"properties\":" + BuildPropertyArrayBody(table, nameKey, valueKey, false) + "}";

        /// <summary>[{name: property, value: value}, ...] of the INSERT's values, the property being the column's other:selectname (else its name); with named set only the columns the table has.</summary>
        protected string BuildPropertyArrayBody(string table, string nameKey, string valueKey, bool named)
        {
            ColumnCollection columns = ColumnMapper.GetColumnCollection(Context, table);
            PayloadBuilder body = new PayloadBuilder();
            int index = 0;
            foreach (EvdeFen.Sql.SqlColumn column in InsertStatement.GetColumns())
            {
                EvdeFen.Sql.ColumnInfo info = columns.Find(column.GetColumnName());
                if (named && info == null) continue;
                body.Set("/json/p[" + index + "]/" + nameKey, StringUtil.Coalesce(info?.GetExtraInfo("other:selectname"), column.GetColumnName()), ParamSource<ValueKind>.W);
                body.Set("/json/p[" + index + "]/" + valueKey, GetInsertValue(column.GetColumnName()), ParamSource<ValueKind>.W);
                index++;
            }
            string text = body.ToString();
            return StringUtil.IsNullOrEmpty(text) ? "[]" : text.Substring(text.IndexOf('['), text.LastIndexOf(']') - text.IndexOf('[') + 1);
        }

        /// <summary>{"vids": [ids]} of a comma-separated id list.</summary>
        protected string BuildContactIdsBody(string ids) => "{\"vids\":[" + string.Join(",", StringUtil.SplitList(ids, true, ',')) + "]}";

        /// <summary>Writes the values of an answer row as output rows, one per value of its most repeated name.</summary>
        protected void WriteNestedRows(IResponse row, IConnectionSettings output)
        {
            int count = 1;
            foreach (DictionaryEntry entry in row.GetNames()) count = System.Math.Max(count, row.GetValueCount((string)entry.Key));
            for (int i = 0; i < count; i++)
            {
                foreach (DictionaryEntry entry in row.GetNames())
                    output.SetColumnValue((string)entry.Key, row.GetValueCount((string)entry.Key) > 1 ? row.GetIndexedValue((string)entry.Key, i) : row.GetValue((string)entry.Key));
                output.WriteRow();
            }
        }

        private static int Kind(EvdeFen.Sql.ColumnInfo column)
        {
            if (column == null) return ParamSource<ValueKind>.W;
            switch ((EvdeFen.Sql.DataType)column.GetDataType())
            {
                case EvdeFen.Sql.DataType.INT: case EvdeFen.Sql.DataType.BIGINT: case EvdeFen.Sql.DataType.DECIMAL: case EvdeFen.Sql.DataType.DOUBLE: return ParamSource<ValueKind>.J;
                case EvdeFen.Sql.DataType.BIT: return ParamSource<ValueKind>.u;
                default: return ParamSource<ValueKind>.W;
            }
        }

        /// <summary>A time given in Unix milliseconds as a date-time text (others as they are).</summary>
        protected string FormatDate(string unixMillis)
        {
            long ms;
            return long.TryParse(unixMillis, out ms) ? System.DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : unixMillis;
        }

        /// <summary>The labels of the values ("value=label" pairs of other:optionvalues, comma separated; with multiple set a value is a ";" list).</summary>
        protected string OptionLabels(string value, EvdeFen.Sql.ColumnInfo column, bool multiple)
        {
            FormParameters labels = ParsePairs(column.GetExtraInfo("other:optionvalues"));
            string[] parts = multiple ? StringUtil.Split(value, ';') : new[] { value };
            return string.Join(";", parts.Select(part => (string)labels.Get(part) ?? part));
        }

        /// <summary>Writes the values of the row as an output row.</summary>
        protected void WriteOutputRow(IResponse row, IConnectionSettings output)
        {
            foreach (DictionaryEntry entry in row.GetNames()) output.SetColumnValue((string)entry.Key, row.GetValue((string)entry.Key));
            output.WriteRow();
        }

        protected void LoadSettings(IConnectionSettings d)
        {
            Context = d;
            Parameters = Copy(d);
            DataConnection = (ConnectionSettings)d.GetObject("connection");
            Query = (EvdeFen.Sql.SqlParser)d.GetObject("query");
            TableName = d.GetProperty("tablename");
        }

        private static IResponse Copy(IConnectionSettings d)
        {
            IResponse input = (IResponse)d.GetObject("input");
            Response copy = new Response();
            if (input == null) return copy;
            foreach (DictionaryEntry entry in input.GetNames())
            {
                string name = (string)entry.Key;
                for (int i = 0; i < input.GetValueCount(name); i++) copy.SetIndexedValue(name, input.GetIndexedValue(name, i), i);
            }
            return copy;
        }

        /// <summary>The object an operation addresses: ObjectFullyQualifiedName, else TableName.</summary>
        public static string RequireObjectName(IConnectionSettings d)
        {
            string name = StringUtil.Coalesce(d.GetProperty("ObjectFullyQualifiedName"), d.GetProperty("TableName"));
            if (StringUtil.IsNullOrEmpty(name)) throw new ConnectorException("500", "ObjectFullyQualifiedName or TableName is required for this operation.");
            return name;
        }

        /// <summary>The property of the object an operation addresses.</summary>
        public static string RequirePropertyName(IConnectionSettings d, string objectName)
        {
            string name = d.GetProperty("PropertyName");
            if (StringUtil.IsNullOrEmpty(name)) throw new ConnectorException("500", "PropertyName is required to change a property of " + objectName + ".");
            return name;
        }

        /// <summary>Trims the value of the name at the index.</summary>
        public static void TrimValue(string name, IResponse row, int index)
        {
            string value = row.GetIndexedValue(name, index);
            if (value != null) row.SetIndexedValue(name, value.Trim(), index);
        }

        /// <summary>A table as "key=value" pairs joined by commas.</summary>
        public static string JoinPairs(FormParameters map) => string.Join(",", StringUtil.GetKeys(map, true).Select(key => key + "=" + map.Get(key)));

        /// <summary>Name pairs as "name=value" joined by commas.</summary>
        public static string JoinNamePairs(SchemaList<string[]> pairs) => string.Join(",", pairs.Select(pair => pair[0] + "=" + pair[1]));

        /// <summary>Reads "key=value" pairs joined by commas back into a table.</summary>
        public static FormParameters ParsePairs(string text)
        {
            FormParameters map = new FormParameters();
            foreach (string pair in StringUtil.SplitList(text, true, ','))
            {
                int at = pair.IndexOf('=');
                if (at > 0) map.Set(pair.Substring(0, at), pair.Substring(at + 1));
            }
            return map;
        }

        /// <summary>A display label: with title set its first letter is upper case; a custom object's label ends in "__c".</summary>
        public static string DisplayLabel(string label, bool title, bool custom)
        {
            label = (label ?? "").Trim();
            if (title && label.Length > 0) label = char.ToUpperInvariant(label[0]) + label.Substring(1);
            if (custom && !StringUtil.EndsWith(label, "__c", true)) label += "__c";
            return label;
        }
    }
}
