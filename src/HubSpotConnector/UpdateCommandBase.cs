namespace HubSpotConnector
{
    /// <summary>
    /// Updates rows. One statement: PrepareBatch sets the request, each answer row goes to
    /// CollectRecord. A batch of parameter sets ("batch"): SendBatch sends them (through t), each
    /// answer row goes to RecordResult. The rows kept (Rows, i) are the output.
    /// </summary>
    internal class UpdateCommandBase : WriteCommandBase
    {
        protected internal SchemaList<IResponse> i = new SchemaList<IResponse>();

        public UpdateCommandBase() : base("PATCH")
        {
        }

        protected override SchemaList<IResponse> SendRows(IResultSet2 batch)
        {
            SendBatch(batch);
            return i;
        }

        public virtual void SendBatch(IResultSet2 batch)
        {
        }

        public virtual void CollectRecord(IResponse row)
        {
            Rows.Add(row);
        }

        public virtual void RecordResult(IResponse row)
        {
            i.Add(row);
        }

        public override void HandleResponse(IResponse row)
        {
            if (batchMode) RecordResult(row); else CollectRecord(row);
        }

        /// <summary>Sends the batch's parameter sets as the inputs of one request (RequestUrl, method HttpMethod) and hands each answer row to the handler.</summary>
        protected void t(IResultSet2 batch, ResultSetReader reader, PayloadBuilder payload, IPageConsumer handler)
        {
            int index = 0;
            while (batch.YR()) WriteInput(payload, reader, index++);
            RequestOptions.SetBody(payload.ToString());
            RequestOptions.AddSource("status", "/json/status");
            Send(handler);
        }
    }
}
