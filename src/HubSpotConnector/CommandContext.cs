using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Base of the handlers of a statement on one table. Besides what ConnectorBase takes in, it
    /// holds the request builder (s, given as "requestbuilder"), the table (H) and its columns (W),
    /// the HTTP method (V), the path of the answer's rows (j) and the rows collected (dgc).
    /// </summary>
    internal class CommandContext : ConnectorBase
    {
        protected internal RequestBuilder s;
        protected internal ColumnCollection W = new ColumnCollection();
        protected internal TableInfo H;
        protected internal string V;
        protected internal string j;
        protected internal SchemaList<IResponse> dgc = new SchemaList<IResponse>();

        /// <summary>Takes in the settings, the table and its columns.</summary>
        protected void Prepare(IConnectionSettings d)
        {
            LoadSettings(d);
            s = (RequestBuilder)d.GetObject("requestbuilder");
            H = (TableInfo)d.GetObject("table");
            ColumnCollection columns = (ColumnCollection)d.GetObject("columns");
            if (columns != null) W = columns;
        }

        /// <summary>Sets the request builder up for the statement, the table and its columns.</summary>
        public void EJ()
        {
            if (s == null) return;
            s.C(Query.GetStatementType());
            s.y(TableName);
            s.D(Query.GetStatement());
            s.n(H);
            s.t(W);
        }

        /// <summary>Checks that every column of the statement is a column of the table.</summary>
        public void QV(SqlCollection<SqlColumn> columns, ColumnCollection tableColumns)
        {
            for (int i = 0; i < columns.Size(); i++)
            {
                string name = columns.Get(i).GetColumnName();
                if (tableColumns.f(name) == null) throw new ConnectorException("500", "The column " + name + " was not found in the table " + TableName + ".");
            }
        }

        /// <summary>Sends the request RequestUrl with method V, the body and paths of RequestOptions, and hands the rows to the consumer.</summary>
        protected void Send(IPageConsumer consumer)
        {
            Parameters.SetValue("url", RequestUrl);
            Parameters.SetValue("requesttype", StringUtil.Coalesce(V, "GET"));
            Parameters.SetValue("postdata", RequestOptions.Body);
            Parameters.SetValue("repeatelement", StringUtil.Coalesce(j, StringUtil.Coalesce(RequestOptions.RepeatPath(), "/json")));
            Parameters.ClearValue("staticxpaths");
            Parameters.ClearValue("staticnames");
            int count = 0;
            foreach (KeyValuePair<string, string> source in RequestOptions.Sources())
            {
                if (!StringUtil.StartsWith(source.Value, "/json", true)) continue;
                Parameters.SetIndexedValue("staticxpaths", source.Value, count);
                Parameters.SetIndexedValue("staticnames", source.Key, count++);
            }
            Context.ExecuteRequest(Executor ?? new RequestExecutor(), Parameters, consumer);
        }

        /// <summary>Writes the rows as output rows.</summary>
        protected void WriteRows(IEnumerable<IResponse> rows)
        {
            foreach (IResponse row in rows)
            {
                foreach (System.Collections.DictionaryEntry entry in row.GetNames())
                    Context.SetColumnValue((string)entry.Key, row.GetValue((string)entry.Key));
                Context.WriteRow();
            }
        }

        /// <summary>
        /// Puts each parameter set of the batch into the payload as inputs[i]: the key column
        /// as "id", the other columns under "properties" by their internal names.
        /// </summary>
        protected void WriteInput(PayloadBuilder payload, ResultSetReader reader, int index)
        {
            for (int c = 0; c < reader.n.Size(); c++)
            {
                string name = reader.n.Get(c).GetColumnName();
                ColumnInfo column = W.f(name);
                string value = reader.Value(name);
                if (column != null && column.GetIsKey())
                    payload.k("/json/inputs[" + index + "]/id", value, ParamSource<ValueKind>.W);
                else
                    payload.k("/json/inputs[" + index + "]/properties/" + StringUtil.Coalesce(column?.GetExtraInfo("other:internalname"), name), value, ParamSource<ValueKind>.W);
            }
        }
    }
}
