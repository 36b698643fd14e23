/*
 * Ends a connection. It releases the workbook session matching the context's options, then, when a
 * "connection" object is present, releases that connection's "_userconnection" property through
 * the shared Host cache. Any failure there becomes a ConnectorException; on success it reports
 * "true" as one output record.
 */
using System;

namespace SharePointConnector
{
  internal class CloseCommand : ExcelCommandBase2, ICommand
  {
    public String GetHelpText()
    {
      return "";
    }

    public void Execute(ConnectionContext context)
    {
      WorkbookSessions.ReleaseSession(ExcelCommandBase2.BuildOptions(context));

      try
      {
        if (context.GetObject("connection") != null)
        {
          var connection = (EvdeFen.Sql.IDataConnection)context.GetObject("connection");
          ExcelCommandBase2.Host.Release(connection.GetConnectionProperty("_userconnection"));
        }
      }
      catch (Exception e)
      {
        throw new ConnectorException("Close", AttributeMatcher.GetMessage(e));
      }

      context.SetOutput("success", "true");
      context.PushRecord();
    }
  }
}
