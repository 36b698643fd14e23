using System;

namespace HubSpotConnector
{
    /// <summary>
    /// RequestManager class for creating requests with multiple values to insert.
    /// </summary>
    internal class BatchRecordOperation : BatchConnectorBase
    {
        /// <summary>
        /// Number of records in the batch just sent; InitializeBatch copies the response that many
        /// times.
        /// </summary>
        private int pendingCount = 0;

        /// <summary>
        /// Prepares the request to create multiple values.
        /// </summary>
        public override void PrepareBatch()
        {
            SetUpBuilder();
            bool isAssociation = AssociationReader.IsAssociationTable(Table);

            // Association tables are posted as one request whose body is built from the statement
            // after it is prepared.
            if (isAssociation)
            {
                ((RestStatement)this.Builder).SetInsertMode(DataConnection.GetBoolProperty("ExpandAssociations", false));
                ((RestStatement)this.Builder).SetAssociationNames(ConnectorBase.ParsePairs(Parameters.GetValue("customAssociationNameMaps")));
                HttpMethod = "post";
            }

            this.Builder.ProcessStatement();
            RequestUrl = this.Builder.GetRequestUrl();

            if (isAssociation)
            {
                RequestOptions.SetBody(((RestStatement)this.Builder).BuildRequestBody());
            }
        }

        /// <summary>
        /// Writes out the values for this request to the object that is used to send the request.
        /// </summary>
        /// <param name="repeatData">The values to create.</param>
        public override void ExecuteBatch(IResultSet2 repeatData)
        {
            // Association tables are rejected here because they cannot be sent in batches.
            if (AssociationReader.IsAssociationTable(Table))
            {
                throw ErrorFactory.CreateFormatted("500", "Table [{0}] does not support batch operations.", new string[] { TableName });
            }

            SetUpBuilder();

            PayloadBuilder requestReader = new PayloadBuilder();
            ((RestStatement)this.Builder).SetBatch(true);
            this.Builder.ProcessStatement();
            RequestUrl = this.Builder.GetRequestUrl();

            HttpMethod = "POST";
            this.Parameters.SetValue("url", RequestUrl);
            this.Parameters.SetValue("requestType", HttpMethod);

            ResultSetReader reader = new ResultSetReader(repeatData, Query, (EvdeFen.Sql.IDataConnection)DataConnection);
            ProcessRecords(repeatData, reader, requestReader);
            Executor = null;
        }

        private void ProcessRecords(IResultSet2 results, ResultSetReader reader, PayloadBuilder d)
        {
            int count = 0;
            while (results.YR())
            {
                // The record's slot inside the current batch runs 0 to 9.
                this.b(d, results, reader, count % 10);

                // Every tenth record sends a full batch; the remainder is sent when the last
                // record is reached, so 23 records go out as 10, 10 and 3.
                if (++count % 10 == 0)
                {
                    pendingCount = 10;
                    Qs(d, this);
                }
                else if (count == results.Yd())
                {
                    // If the row total is a multiple of ten the first branch already sent the last
                    // batch, so nothing is sent twice.
                    pendingCount = count % 10;
                    Qs(d, this);
                }
            }
        }

        /// <summary>
        /// Marks a record returned by the server as successful and keeps it for the results.
        /// </summary>
        /// <param name="d">Result Object produced by the call.</param>
        public override void OnRecordProcessed(IResponse d)
        {
            d.SetValue("Success", "true");
            Rows.Add(d);
        }

        /// <summary>
        /// Adds the given record once for each record of the current batch.
        /// </summary>
        /// <param name="d">Record to add.</param>
        public override void InitializeBatch(IResponse d)
        {
            for (int i = 0; i < pendingCount; ++i)
            {
                this.S.Add(d);
            }
        }
    }
}
