/*
 * Creates a sheet, and optionally a header row, in an Excel workbook. When
 * AttributeMatcher.Z(file) is true, the existing workbook is opened, but only if the "overwrite"
 * input is true; otherwise the command fails. The new sheet named by "sheet" then gets the
 * comma-separated "columnnames" written across its first row, with the matching "columnformats"
 * entry applied to each header cell. The workbook is saved, and the session is closed unless it is
 * cached under the "handle" input.
 */
using System;

namespace SharePointConnector
{
  internal class CreateCommand : ExcelCommandBase2, ICommand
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
      var overwrite = AttributeMatcher.ToBoolean(context.GetInput("overwrite"), false);
      var options = ExcelCommandBase2.BuildOptions(context);
      options.ColumnStyle = true;
      WorkbookSession2 session = null;

      try
      {
        session = WorkbookSessions.Open(options, false);

        if (AttributeMatcher.Z(file))
        {
          if (!overwrite)
          {
            throw ExcelMessages.CreateException("CreateException", "File exists and overwrite was set to false.", System.Array.Empty<object>());
          }

          session.Open();
        }

        ExcelHelper.RequireSheet("sheet", context);
        var cursor = session.CreateSheet(context.GetInput("sheet")).GetCursor();
        String columnNames = context.GetInput("columnnames");
        var names = new String[0];

        if (!AttributeMatcher.IsNullOrEmpty(columnNames))
        {
          names = AttributeMatcher.Split(columnNames, ",");
        }

        String columnFormats = context.GetInput("columnformats");
        var formats = new String[0];

        if (!AttributeMatcher.IsNullOrEmpty(columnFormats))
        {
          formats = AttributeMatcher.Split(columnFormats, ",");
        }

        // Names drive the loop: formats beyond the last name are ignored, columns without a format
        // get none set, and with no names no header row is written.
        for (int column = 0; column < names.Length; column++)
        {
          cursor.SetColumn(column);
          cursor.SetRow(0);
          cursor.SetCellValue(names[column]);

          if (formats.Length > column && formats[column] != null)
          {
            cursor.SetCellFormat(formats[column]);
          }
        }

        session.Save(false);
      }
      finally
      {
        if (session != null && !WorkbookSessions.IsCached(options.SheetName))
        {
          session.Close();
        }
      }
    }
  }
}
