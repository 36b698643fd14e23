/*
 * Deletes blocks of rows from one sheet of a workbook file. The inputs are checked first: a
 * supported version, a file rather than a stream, a sheet name, a positive "count", and every row
 * id a non-negative integer. With no row ids, the whole range of the sheet's cursor is removed;
 * otherwise "count" rows are removed starting at each id. The workbook is then recalculated unless
 * "recalculate" is false. Finally it is either saved at once, when "CloseFile" is true, or only
 * marked as having a pending commit.
 */
using System;

namespace SharePointConnector
{
  internal class DeleteRowsCommand : ExcelCommandBase2, ICommand
  {
    public String GetHelpText()
    {
      return "";
    }

    public void Execute(ConnectionContext context)
    {
      if (!ExcelCommandBase2.IsVersionSupported(context))
      {
        throw ExcelMessages.CreateException("DeleteRowException", "This Excel file version is not supported.", System.Array.Empty<object>());
      }

      String sheet = context.GetInput("sheet");

      if (ExcelCommandBase2.IsStreamInput(context))
      {
        throw ExcelMessages.CreateException("DeleteRowException", "The stream data could not be modified", System.Array.Empty<object>());
      }

      if (AttributeMatcher.IsNullOrEmpty(sheet))
      {
        throw ExcelMessages.CreateException("DeleteRowException", "You must specify a sheet", System.Array.Empty<object>());
      }

      var rowIds = new ObjectList();
      ExcelHelper.RequireSheet("count", context);
      // A missing or unparsable count becomes -1, so it fails the check below just as 0 does.
      int count = AttributeMatcher.ParseInt(context.GetInput("count"), -1);

      if (count <= 0)
      {
        throw ExcelMessages.CreateException("DeleteRowException", "The row count to delete from the document was not a positive integer.", System.Array.Empty<object>());
      }

      ExcelHelper.RequireColumns("rowid", context.GetInput());
      int rowIdCount = context.GetCount("rowid");

      if (rowIdCount != 0)
      {
        int rowId = -1;

        for (int index = 0; index < rowIdCount; index++)
        {
          // Unparsable ids also become -1 and are rejected.
          rowId = AttributeMatcher.ParseInt(context.cd("RowId", index), -1);

          if (rowId < 0)
          {
            throw ExcelMessages.CreateException("DeleteRowException", "The RowId [{0}] is invalid.", new object[] { rowId });
          }

          rowIds.Add(rowId);
        }
      }

      bool recalculate = AttributeMatcher.ToBoolean(context.GetInput("recalculate"), true);
      var options = ExcelCommandBase2.BuildOptions(context);
      WorkbookSession2 session = null;

      try
      {
        session = WorkbookSessions.Open(options, false);
        session.Open();
        SheetHandle sheetHandle = ExcelCommandBase2.OpenSheet(session, sheet);
        RangeCursor cursor = sheetHandle.GetCursor();

        if (rowIdCount == 0)
        {
          sheetHandle.Rewind();
          // Bounds are inclusive: FirstRow 0 and LastRow 9 delete 10 rows.
          cursor.DeleteRows(cursor.bounds.FirstRow, cursor.bounds.LastRow - cursor.bounds.FirstRow + 1);
        }
        else
        {
          // Each delete shifts the rows below it, so later ids are moved up by the rows already
          // deleted above them.
          var deletedRows = new System.Collections.Generic.List<int>();
          foreach (var item in rowIds)
          {
            // Row ids are 1-based and sheet rows 0-based, so id 3 is row 2.
            int row = ExcelCommandBase2.Decrement((int)item);
            int shift = 0;
            foreach (int deletedRow in deletedRows)
            {
              // Example with count 2 and ids 3 then 6: rows 2 and 3 go first, so row 5 gets shift
              // min(2, 3) = 2 and the delete starts at row 3, where the original rows 5 and 6 now
              // sit.
              if (deletedRow < row) shift += Math.Min(count, row - deletedRow);
            }
            cursor.DeleteRows(row - shift, count);
            deletedRows.Add(row);
            // Each processed id is echoed in the "RowId#" output.
            context.SetOutput("RowId#", "" + item);
          }
        }

        if (recalculate)
        {
          session.Recalculate();
        }

        String file = context.GetInput("file");

        if (AttributeMatcher.ToBoolean(context.GetInput("CloseFile"), false))
        {
          session.Save(true);
        }
        else
        {
          session.SetCommitPending(true);
        }

        context.SetOutput("file", file);
        context.SetOutput("sheet", sheetHandle.GetName());
        context.AddMessage("Updated workbook: " + file, "" + count + " rows deleted from " + sheetHandle.GetName());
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
