namespace HubSpotConnector
{
    /// <summary>
    /// Deletes rows. One statement: PrepareBatch sets the request, each answer row goes to
    /// OnRecordProcessed (kept in Rows, the output). A batch of parameter sets ("batch"):
    /// ExecuteBatch puts records into a payload with b and sends it with Qs; each answer row goes
    /// to OnRecordProcessed and InitializeBatch, which keeps the output rows in S.
    /// </summary>
    internal class BatchConnectorBase : WriteCommandBase
    {
        protected internal SchemaList<IResponse> S = new SchemaList<IResponse>();

        public BatchConnectorBase() : base("DELETE")
        {
        }

        protected override SchemaList<IResponse> SendRows(IResultSet2 batch)
        {
            ExecuteBatch(batch);
            return S;
        }

        public virtual void ExecuteBatch(IResultSet2 batch)
        {
        }

        public virtual void OnRecordProcessed(IResponse row)
        {
            Rows.Add(row);
        }

        public virtual void InitializeBatch(IResponse row)
        {
            S.Add(row);
        }

        public override void HandleResponse(IResponse row)
        {
            OnRecordProcessed(row);
            if (batchMode) InitializeBatch(row);
        }

        /// <summary>Puts the key of the current parameter set into the payload as inputs[index].</summary>
        protected void b(PayloadBuilder payload, IResultSet2 results, ResultSetReader reader, int index)
        {
            for (int c = 0; c < reader.n.Size(); c++)
            {
                EvdeFen.Sql.ColumnInfo column = Columns.Find(reader.n.Get(c).GetColumnName());
                if (column != null && column.GetIsKey())
                    payload.k("/json/inputs[" + index + "]/id", reader.Value(column.GetColumnName()), ParamSource<ValueKind>.W);
            }
        }

        /// <summary>Sends the payload to RequestUrl with method HttpMethod, hands the answer rows to the handler and starts a new payload.</summary>
        protected void Qs(PayloadBuilder payload, IPageConsumer handler)
        {
            RequestOptions.SetBody(payload.ToString());
            Parameters.SetValue("postdata", RequestOptions.Body);
            Send(handler);
            payload.t(true);
        }
    }
}
