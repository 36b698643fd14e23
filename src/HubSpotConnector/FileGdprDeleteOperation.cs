using System;
using System.Linq;

namespace HubSpotConnector
{
    /// <summary>
    /// RequestManager class for handling deleting files.
    /// </summary>
    internal class FileGdprDeleteOperation : ConnectorBase, ConnectorBase2, IPageConsumer
    {
        /// <summary>
        /// Prepare the request for deleting a file.
        /// </summary>
        /// <param name="d">Settings containing the configuration for this request.</param>
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);
            // Marks the request as a delete procedure before the request is sent.
            Parameters.SetValue("IsDeleteProcedure", "true");

            string fileId = d.GetProperty("fileId");
            // An empty file id is rejected before any request is built.
            if (StringUtil.IsNullOrEmpty(fileId))
            {
                throw new ConnectorException("500", "FileId is required to delete a file.");
            }

            // The endpoint is fixed to the public API host rather than the configurable base URL.
            Parameters.SetValue("url", "https://api.hubapi.com/files/v3/files/" + fileId + "/gdpr-delete");
            Parameters.SetValue("requesttype", "DELETE");

            d.ExecuteRequest(new RequestExecutor(), Parameters, this);
        }

        /// <summary>
        /// Returns the callback state. This operation uses none.
        /// </summary>
        public string GetCallbackState()
        {
            string d = null;

            return d;
        }

        /// <summary>
        /// This method transforms the response from the API to the result expected by the query processor.
        /// </summary>
        /// <param name="d">Object containing the response from the API.</param>
        public void HandleResponse(IResponse d)
        {
            Context.SetColumnValue("Success", d.GetValue("Success"));

            Context.WriteRow();
        }
    }
}
