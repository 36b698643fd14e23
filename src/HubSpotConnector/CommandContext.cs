using System.Collections.Generic;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Base of the handlers of a statement on one table. Besides what ConnectorBase takes in, it
    /// holds the request builder (Builder, given as "requestbuilder"), the table (Table) and its columns (Columns),
    /// the HTTP method (HttpMethod), the path of the answer's rows (RowsPath) and the rows collected (Rows).
    /// </summary>
    internal class CommandContext : ConnectorBase
    {
        protected internal RequestBuilder Builder;
        protected internal ColumnCollection Columns = new ColumnCollection();
        protected internal TableInfo Table;
        protected internal string HttpMethod;
        protected internal string RowsPath;
        protected internal SchemaList<IResponse> Rows = new SchemaList<IResponse>();

        /// <summary>Takes in the settings, the table and its columns.</summary>
        protected void Prepare(IConnectionSettings d)
        {
            LoadSettings(d);
            Builder = (RequestBuilder)d.GetObject("requestbuilder");
            Table = (TableInfo)d.GetObject("table");
            ColumnCollection columns = (ColumnCollection)d.GetObject("columns");
            if (columns != null) Columns = columns;
        }

        /// <summary>Sets the request builder up for the statement, the table and its columns.</summary>
        public void SetUpBuilder()
        {
            if (Builder == null) return;
            Builder.SetStatementType(Query.GetStatementType());
            Builder.SetTableName(TableName);
            Builder.SetStatement(Query.GetStatement());
            Builder.SetTable(Table);
            Builder.SetColumns(Columns);
        }

        /// <summary>Checks that every column of the statement is a column of the table.</summary>
        public void CheckColumns(SqlCollection<SqlColumn> columns, ColumnCollection tableColumns)
        {
            for (int i = 0; i < columns.Size(); i++)
            {
                string name = columns.Get(i).GetColumnName();
                if (tableColumns.Find(name) == null) throw new ConnectorException("500", "The column " + name + " was not found in the table " + TableName + ".");
            }
        }

        /// <summary>Sends the request RequestUrl with method HttpMethod, the body and paths of RequestOptions, and hands the rows to the consumer.</summary>
        protected void Send(IPageConsumer consumer)
        {
            Parameters.SetValue("url", RequestUrl);
            Parameters.SetValue("requesttype", StringUtil.Coalesce(HttpMethod, "GET"));
            Parameters.SetValue("postdata", RequestOptions.Body);
            Parameters.SetValue("repeatelement", StringUtil.Coalesce(RowsPath, StringUtil.Coalesce(RequestOptions.RepeatPath(), "/json")));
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
                ColumnInfo column = Columns.Find(name);
                string value = reader.Value(name);
                if (column != null && column.GetIsKey())
                    payload.k("/json/inputs[" + index + "]/id", value, ParamSource<ValueKind>.W);
                else
                    payload.k("/json/inputs[" + index + "]/properties/" + StringUtil.Coalesce(column?.GetExtraInfo("other:internalname"), name), value, ParamSource<ValueKind>.W);
            }
        }
    }
}
