using System;
using System.Linq;

namespace HubSpotConnector
{
    /// <summary>
    /// RequestManager class for counting returned results.
    /// </summary>
    internal class TotalCountOperation : ConnectorBase, ConnectorBase2, IPageConsumer
    {
        /// <summary>
        /// Prepare the request to count the results of another procedure.
        /// </summary>
        /// <param name="d">Settings containing the configuration for this request.</param>
        public void Execute(IConnectionSettings d)
        {
            LoadSettings(d);

            int endpointUrlIndex, bodyIndex;

            // The two columns may come in either order; whichever is not named EndpointUrl is
            // taken as the body.
            if (StringUtil.EqualsIgnoreCase("EndpointUrl", Query.GetStatement().GetColumns().Get(0).GetColumnName()))
            {
                endpointUrlIndex = 0;
                bodyIndex = 1;
            }
            else
            {
                endpointUrlIndex = 1;
                bodyIndex = 0;
            }

            Parameters.SetValue("requesttype", "POST");
            Parameters.SetValue("repeatelement", "/json/total");
            // Both values are evaluated from their expressions, so each column must hold a value
            // that can be read as text.
            Parameters.SetValue("url", Query.GetStatement().GetColumns().Get(endpointUrlIndex).GetValueExpr().Evaluate().GetOriginalValue().ToString());
            Parameters.SetValue("postdata", Query.GetStatement().GetColumns().Get(bodyIndex).GetValueExpr().Evaluate().GetOriginalValue().ToString());

            // Send the request
            // The response will contain the total count as /json/total
            d.ExecuteRequest(new RequestExecutor(), Parameters, this);
        }

        /// <summary>
        /// This method transforms the response from the API to the result expected by the query processor.
        /// </summary>
        /// <param name="d">Object containing the response from the API.</param>
        public void HandleResponse(IResponse d)
        {
            // Only the total field of the response is kept, reported as totalCount.
            Context.SetColumnValue("totalCount", d.GetValue("total"));

            Context.WriteRow();
        }

        /// <summary>
        /// Returns the callback state.
        /// Not supported by this RequestManager.
        /// </summary>
        public string GetCallbackState()
        {
            string d = null;

            return d;
        }
    }
}
