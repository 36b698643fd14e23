using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Reads a table page by page. RequestedPageSize is the page size asked for and PageSize the one used, PageToken the token of
    /// the page, PageRowCount the rows read of it, NextPage the next page. For each page PrepareRequest sets the
    /// request and AddColumnParameter the source of each column; each row goes through
    /// ProcessRecord (values into the output row, by FieldMap: answer field to column) and FinishRecord;
    /// ReadPage sees the last row of a page and sets the next one through NextPage.
    /// </summary>
    internal class PagedTableReader : CommandContext, ConnectorBase2, IPageConsumer
    {
        protected internal int RequestedPageSize;
        protected internal int PageSize;
        protected internal int PageRowCount;
        protected internal string PageToken = "0";
        protected internal PageProvider NextPage = new PageProvider();
        protected internal object BuiltFieldMap;
        protected internal FormParameters FieldMap = new FormParameters();
        private IResponse last;
        private int needed, read;

        public void Execute(IConnectionSettings d)
        {
            Prepare(d);
            SetUpBuilder();
            RequestedPageSize = PageSize = StringUtil.ParseInt(DataConnection == null ? null : DataConnection.GetConnectionProperty("Pagesize"), 100);
            ApplyQueryOptions();
            if (base.Builder != null) base.Builder.ProcessStatement();
            needed = RowsNeeded();
            while (true)
            {
                string current = PageToken;
                PageRowCount = 0;
                last = null;
                if (base.Builder != null) base.Builder.SetPageToken(PageToken);
                RequestOptions.Reset();
                PrepareRequest();
                for (int i = 0; i < Columns.GetCount(); i++) AddColumnParameter(Columns.Get(i));
                Send(this);
                if (last != null) ReadPage(last);
                string next = NextPage.Take();
                if (needed > 0 && read >= needed) break;
                if (StringUtil.IsNullOrEmpty(next) || next == current) break;
                PageToken = next;
            }
        }

        protected internal virtual void ApplyQueryOptions()
        {
            if (base.Builder != null) base.Builder.SetPageSize(PageSize);
        }

        public virtual void PrepareRequest()
        {
            RequestUrl = base.Builder?.GetRequestUrl();
        }

        public virtual void AddColumnParameter(ColumnInfo column)
        {
            RequestOptions.AddSource(column.GetColumnName(), column.GetColumnName());
        }

        /// <summary>
        /// The rows the query needs: those up to OFFSET + LIMIT when the WHERE and ORDER BY are all
        /// in the request (a LIMIT the engine keeps is not in the statement, ApiRequester), else all (0).
        /// </summary>
        private int RowsNeeded()
        {
            SqlQueryStatement select = Query == null ? null : Query.GetSelect();
            if (select == null || select.GetLimit() <= 0 || base.Builder == null || base.Builder.PendingOperations.Size() > 0) return 0;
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
            for (int i = 0; i < Columns.GetCount(); i++)
            {
                string name = Columns.Get(i).GetColumnName();
                string value = row.GetNames().ContainsKey(name) ? row.GetValue(name) : row.GetValue(StringUtil.Coalesce(RequestOptions.Source(name), name));
                base.Context.SetColumnValue(name, value);
            }
            PageRowCount++;
            BuiltFieldMap = FieldMap;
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
