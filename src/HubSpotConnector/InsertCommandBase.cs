using System.Collections;
using System.Linq;

namespace HubSpotConnector
{
    /// <summary>
    /// Inserts rows. One statement: PrepareInsert sets the request, each answer row goes to
    /// CollectRow. A batch of parameter sets ("batch"): ExecuteBatch sends them (through t), each
    /// answer row goes to CollectRow. Then each kept row (Rows) goes to SetRowResult, which keeps
    /// the output rows in b.
    /// </summary>
    internal class InsertCommandBase : CommandContext, ConnectorBase2, IPageConsumer
    {
        protected internal ArrayList b = new ArrayList();

        public void Execute(IConnectionSettings d)
        {
            Prepare(d);
            IResultSet2 batch = d.GetObject("batch") as IResultSet2;
            if (batch != null)
            {
                SetUpBuilder();
                ExecuteBatch(batch);
            }
            else
            {
                PrepareInsert();
                HttpMethod = StringUtil.Coalesce(HttpMethod, "POST");
                Send(this);
            }
            foreach (IResponse row in Rows) SetRowResult(row);
            WriteRows(b.Cast<IResponse>());
        }

        public virtual void PrepareInsert()
        {
        }

        public virtual void ExecuteBatch(IResultSet2 batch)
        {
        }

        public virtual void CollectRow(IResponse row)
        {
            Rows.Add(row);
        }

        public virtual void SetRowResult(IResponse row)
        {
            b.Add(row);
        }

        public void HandleResponse(IResponse row) => CollectRow(row);

        /// <summary>Sends the batch's parameter sets as the inputs of one request (RequestUrl, method HttpMethod) and hands each answer row to the handler.</summary>
        protected void t(IResultSet2 batch, ResultSetReader reader, PayloadBuilder payload, IPageConsumer handler)
        {
            int index = 0;
            while (batch.YR()) WriteInput(payload, reader, index++);
            RequestOptions.SetBody(payload.ToString());
            Send(handler);
        }
    }
}
