using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Reads a table page by page. h is the page size asked for and I the one used, T the token of
    /// the page, t the rows read of it, q the next page. For each page PrepareRequest sets the
    /// request and AddColumnParameter the source of each column; each row goes through
    /// ProcessRecord (values into the output row, by V: answer field to column) and FinishRecord;
    /// ReadPage sees the last row of a page and sets the next one through q.
    /// </summary>
    internal class PagedTableReader : CommandContext, ConnectorBase2, IPageConsumer
    {
        protected internal int h;
        protected internal int I;
        protected internal int t;
        protected internal string T = "0";
        protected internal PageProvider q = new PageProvider();
        protected internal object s;
        protected internal FormParameters V = new FormParameters();
        private IResponse last;
        private int needed, read;

        public void Execute(IConnectionSettings d)
        {
            Prepare(d);
            SetUpBuilder();
            h = I = StringUtil.ParseInt(DataConnection == null ? null : DataConnection.GetConnectionProperty("Pagesize"), 100);
            ApplyQueryOptions();
            if (base.Builder != null) base.Builder.m();
            needed = RowsNeeded();
            while (true)
            {
                string current = T;
                t = 0;
                last = null;
                if (base.Builder != null) base.Builder.W(T);
                RequestOptions.Reset();
                PrepareRequest();
                for (int i = 0; i < Columns.v(); i++) AddColumnParameter(Columns.i(i));
                Send(this);
                if (last != null) ReadPage(last);
                string next = q.Take();
                if (needed > 0 && read >= needed) break;
                if (StringUtil.IsNullOrEmpty(next) || next == current) break;
                T = next;
            }
        }

        protected internal virtual void ApplyQueryOptions()
        {
            if (base.Builder != null) base.Builder.a(I);
        }

        public virtual void PrepareRequest()
        {
            RequestUrl = base.Builder?.k();
        }

        public virtual void AddColumnParameter(ColumnInfo column)
        {
            RequestOptions.q(column.GetColumnName(), column.GetColumnName());
        }

        /// <summary>
        /// The rows the query needs: those up to OFFSET + LIMIT when the WHERE and ORDER BY are all
        /// in the request (a LIMIT the engine keeps is not in the statement, ApiRequester), else all (0).
        /// </summary>
        private int RowsNeeded()
        {
            SqlQueryStatement select = Query == null ? null : Query.GetSelect();
            if (select == null || select.GetLimit() <= 0 || base.Builder == null || base.Builder.dgl.RK() > 0) return 0;
            return select.GetLimit() + System.Math.Max(select.GetOffset(), 0);
        }

        public void HandleResponse(IResponse row)
        {
            if (needed > 0 && read >= needed) return;
            read++;
            last = row;
            ProcessRecord(row);
            FinishRecord(row);
        }

        /// <summary>Writes the values of the table's columns from the row into the output row.</summary>
        public virtual void ProcessRecord(IResponse row)
        {
            for (int i = 0; i < Columns.v(); i++)
            {
                string name = Columns.i(i).GetColumnName();
                string value = row.GetNames().ContainsKey(name) ? row.GetValue(name) : row.GetValue(StringUtil.Coalesce(RequestOptions.Source(name), name));
                base.Context.SetColumnValue(name, value);
            }
            t++;
            s = V;
        }

        public virtual void ReadPage(IResponse row)
        {
        }

        public virtual void FinishRecord(IResponse row)
        {
            base.Context.WriteRow();
        }
    }
}
