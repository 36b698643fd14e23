using System;
using SharePointConnector;

namespace SharePointActions
{
    /// <summary>
    /// Deletes a named document from a library.
    /// </summary>
    internal class ClassDeleteDocument : IAction
    {
        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="proc"></param>
        public void Execute(IDataProcedure proc)
        {
            // Create the HTTP client
            HTTPClient httpClient = new HTTPClient(this);
            SPHelper.LoadConnection(proc, httpClient);

            // Read parameters
            SPHelper.VerifyNotEmpty("library", proc);
            SPHelper.VerifyNotEmpty("name", proc);

            if (Utils.IsUsingPlatformClient())
            {
                Utils.SetPlatformClient(proc, null);
                httpClient.Config("UsePlatformHTTPClient=true");
            }

            bool deleted = false;
            try
            {
                httpClient.SetLibrary(proc.GetParameterString("library"));
                String name = proc.GetParameterString("name");
                // Enables the client's non-table check before the delete.
                httpClient.SetNonTableCheck(true);
                httpClient.DeleteDocument(name);
                deleted = true;
            }
            catch (System.Exception e)
            {
                SPHelper.LogException(proc, httpClient, e);
                SPHelper.WarnOrRaise(proc, e);
            }

            // Also runs after a warned failure, so the output always has one empty row with all
            // columns; "result" is "true" only when the delete succeeded.
            proc.GetOutputTable().SetRow(new PropertyDictionary());
            proc.GetOutputTable().SetColumns("*");
            proc.SetParameter("result", deleted ? "true" : "false");
            proc.ResultTableComplete();
        }

        public string GetActionID()
        {
            return "";
        }
    }
}
