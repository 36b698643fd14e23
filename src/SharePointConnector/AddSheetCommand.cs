/*
 * Removes a sheet from an Excel workbook. After the version check it opens a session with
 * ColumnStyle forced on, and opens the existing workbook when AttributeMatcher.Z(file) is true. It
 * then deletes the sheet named by the "sheet" input, falling back to "sheet1", and saves.
 */
using System;

namespace SharePointConnector
{
  internal class AddSheetCommand : ExcelCommandBase2, ICommand
  {
    public String GetHelpText()
    {
      return "";
    }

    public void Execute(ConnectionContext context)
    {
      if (!ExcelCommandBase2.IsVersionSupported(context))
      {
        throw ExcelMessages.CreateException("CreateException", "This Excel file version is not supported.", System.Array.Empty<object>());
      }

      String file = context.GetInput("file");
      var options = ExcelCommandBase2.BuildOptions(context);
      options.ColumnStyle = true;
      WorkbookSession2 session = null;

      try
      {
        session = WorkbookSessions.Open(options, false);

        if (AttributeMatcher.Z(file))
        {
          session.Open();
        }

        ExcelHelper.RequireFile("sheet", context.GetInput());
        session.DeleteSheet(ExcelCommandBase2.GetOrDefault(context, "sheet", "sheet1"));
        session.Save(false);
      }
      finally
      {
        // A session cached under the "handle" input stays open for later commands; only uncached
        // sessions are closed here.
        if (session != null && !WorkbookSessions.IsCached(options.SheetName))
        {
          session.Close();
        }
      }
    }
  }
}
