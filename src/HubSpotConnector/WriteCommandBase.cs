namespace HubSpotConnector
{
    /// <summary>
    /// Base of the commands that change rows. One statement: PrepareBatch sets the request, which
    /// is sent with the method HttpMethod (the command's own method when HttpMethod is not set), and the rows kept in
    /// Rows are the output. A batch of parameter sets ("batch"): SendRows sends them and gives the
    /// output rows back.
    /// </summary>
    internal abstract class WriteCommandBase : CommandContext, ConnectorBase2, IPageConsumer
    {
        private readonly string method;
        protected bool batchMode;

        protected WriteCommandBase(string method)
        {
            this.method = method;
        }

        public void Execute(IConnectionSettings d)
        {
            Prepare(d);
            IResultSet2 batch = d.GetObject("batch") as IResultSet2;
            if (batch != null)
            {
                batchMode = true;
                SetUpBuilder();
                WriteRows(SendRows(batch));
                return;
            }
            PrepareBatch();
            HttpMethod = StringUtil.Coalesce(HttpMethod, method);
            Send(this);
            WriteRows(Rows);
        }

        public virtual void PrepareBatch()
        {
        }

        /// <summary>Sends the batch's parameter sets and gives back the output rows.</summary>
        protected abstract SchemaList<IResponse> SendRows(IResultSet2 batch);

        public abstract void HandleResponse(IResponse row);
    }
}
