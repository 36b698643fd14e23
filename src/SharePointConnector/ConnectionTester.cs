/*
 * Tests a connection by building a GetTables request from the connection properties and the
 * language service's connection object. It applies that request, then checks that the MetadataFile
 * setting is true. On success it reports success=true; otherwise it throws. Every failure,
 * including the not-found error it raises itself, is caught and rethrown as a "Test connection
 * failed" error that carries the root cause message.
 */
using System;

namespace SharePointConnector
{
    internal class ConnectionTester : ExcelCommandBase, ICommand
    {
        public void Execute(ConnectionContext handler)
        {
            this.Context = handler;

            // check file path
            JsonNodeBuilder header = JsonObjectFactory.Copy(handler.ConnProps());
            header.Put("operation", "GetTables");
            JsonNodeBuilder connection = ((IServiceLocator)handler.GetService("language.service"))
                .GetSettings("_connection");
            header.Put("connectionobject",
                connection.GetValue("connectionobject"));
            try
            {
                this.ApplyProperties(header);

                if (AttributeMatcher.IsTrue(header.GetValue("MetadataFile")))
                {
                    handler.SetAttribute("success", "true");
                    handler.ProcessResult();
                }
                else
                {
                    throw ExcelMessages.CreateException("ExecuteOperationException",
                        "Excel file does not exist or the driver does not have access to the specified path.");

                }
            }
            catch (Exception e)
            {
                throw ExcelMessages.CreateException("ExecuteOperationException",
                    "Test connection failed: {0}", new object[] {ExceptionHelper.GetRootCauseMessage(e) });
            }
        }

        public string GetTag()
        {
            return "";
        }
    }
}
