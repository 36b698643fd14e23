/*
 * Reads the cells of one sheet at a time from a SessionContext. SelectSheet resets the row and
 * column indexes to 0, and callers move them with SetRowIndex and SetColumnIndex. Each read calls
 * LocateCell, which loops over the session's positions until it meets or passes the requested
 * cell. A cell the session is already past is reported as Passed and read as missing, so reads
 * should go in row order and, within a row, in column order. Once the loop runs out, endOfSheet
 * makes every later read return null.
 */
using System;
using System.IO;

namespace SharePointConnector
{
  internal class DocReaderAdapter : WorkbookDriver, SessionHandle
  {
    /// <summary>
    /// Stays -1 until SelectSheet sets both indexes to 0.
    /// </summary>
    private int rowIndex = -1;

    private SessionContext session;

    private ConnectionOptions options;

    /// <summary>
    /// True under column-format type detection (SkipTop -1, the default set by
    /// ExcelCommandBase2.ApplyTypeDetection); it selects which session value GetCellType maps.
    /// </summary>
    private bool useColumnFormat;

    private bool endOfSheet;

    private String currentSheet;

    private bool uses1904;

    private int columnIndex = -1;

    public DocReaderAdapter(SessionContext session, ConnectionOptions options)
    {
      this.session = session;
      this.options = options;
      this.useColumnFormat = options.SkipTop == -1;
    }

    public void Open()
    {
      // BuildOptions sets IncludeCustomNames for stream input and puts the stream in Tag;
      // otherwise NullValueText holds the file path.
      if (options.IncludeCustomNames)
      {
        session.T((Stream) options.Tag);
      }
      else
      {
        session.o(options.NullValueText);
      }

      // Read once after opening; every formatted value uses it.
      uses1904 = this.Uses1904Dates();
    }

    public void Close()
    {
      session.T();
    }

    public void Save(bool overwrite)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.save");
    }

    public void CreateSheet(String name)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.create");
    }

    public void DeleteSheet(String name)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.delete");
    }

    public SheetInfo[] GetSheets()
    {
      return null;
    }

    public ValueMap<String, String> GetNamedRanges()
    {
      return null;
    }

    public String GetNamedRange(String name)
    {
      return session.D("NamedRange=" + name);
    }

    public String GetDimension()
    {
      return session.D("Dimension");
    }

    public void SelectSheet(String name)
    {
      // A repeated SelectSheet of the same name, ignoring case, makes no session calls, though the
      // indexes still go back to 0.
      if (!AttributeMatcher.EqualsIgnoreCase(currentSheet, name))
      {
        session.f(name);
        endOfSheet = !session.h();
        currentSheet = name;
      }

      rowIndex = 0;
      columnIndex = 0;
    }

    public int GetColumnIndex()
    {
      return columnIndex;
    }

    public int GetRowIndex()
    {
      return rowIndex;
    }

    public String ReadValue(String type)
    {
      if (!endOfSheet)
      {
        String value = null;
        // Only Found yields a value. Passed means the cell is absent and leaves value null, and
        // NotFound also ends the sheet.
        int position = LocateCell(rowIndex, columnIndex);

        if (position == NotFound)
        {
          endOfSheet = true;
        }
        else if (position == Found)
        {
          value = session.y();
        }

        // Null becomes "" when nullvaluemode is readasempty (ShowEmptyRows), and "" becomes null
        // when emptyvaluemode is readasnull (EnableOleDb). Any other text is formatted for the
        // requested type using the workbook's date system.
        if (value == null)
        {
          if (options.ShowEmptyRows)
          {
            value = "";
          }
        }
        else if (value.Equals(""))
        {
          if (options.EnableOleDb)
          {
            value = null;
          }
        }
        else
        {
          value = ExcelHelper.FormatValue(value, type, uses1904, System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
      }

      return null;
    }

    public String ReadRawValue()
    {
      if (!endOfSheet)
      {
        String value = null;
        int position = LocateCell(rowIndex, columnIndex);

        if (position == NotFound)
        {
          endOfSheet = true;
        }
        else if (position == Found)
        {
          value = session.GetRange();
        }

        if (value == null)
        {
          if (options.ShowEmptyRows)
          {
            value = "";
          }
        }
        else if (value.Equals(""))
        {
          if (options.EnableOleDb)
          {
            value = null;
          }
        }
        else
        {
          // Same rules as ReadValue, except the value is always formatted as "string".
          value = ExcelHelper.FormatValue(value, "string", uses1904, System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
      }

      return null;
    }

    public String GetCellType()
    {
      if (!endOfSheet)
      {
        int position = LocateCell(rowIndex, columnIndex);

        if (position == NotFound)
        {
          endOfSheet = true;
        }
        else
        {
          if (position == Found)
          {
            return ExcelHelper.MapToSchemaType(useColumnFormat ? session.y(session.f()) : session.D());
          }

          // An absent cell (Passed) is typed "string", as is any cell once the sheet has ended.
          return "string";
        }
      }

      return "string";
    }

    public void SetRowIndex(int row)
    {
      // Only the stored index changes; the session position is checked on the next read through
      // LocateCell.
      if (row != rowIndex)
      {
        rowIndex = row;
      }
    }

    public void SetColumnIndex(int column)
    {
      if (column != columnIndex)
      {
        columnIndex = column;
      }
    }

    public void WriteValue(String value)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setCellValue");
    }

    public void WriteCellType(String type)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setCellType");
    }

    public void WriteFormula(String formula)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setCellFormula");
    }

    public void WriteColumnFormat(String format)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.setColFormat");
    }

    public void Recalculate()
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.recalculate");
    }

    public void InsertRows(int start, int count)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.insertRows");
    }

    public void InsertColumns(int start, int count)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.insertColumns");
    }

    public void DeleteRows(int start, int count)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.deleteRows");
    }

    public void DeleteColumns(int start, int count)
    {
      new ConnectorException("ExcelException", "The \"{0}\" method is not supported.", "ExcelDocReader.deleteColumns");
    }

    public bool Uses1904Dates()
    {
      return AttributeMatcher.ToBoolean(this.session.D("Use1904"), false);
    }

    public void OnError(int code, String message)
    {
      // Errors are logged only when the "logfile" input gave a log file name.
      if (!AttributeMatcher.IsNullOrEmpty(this.options.FileName))
      {
        LogManager.p(this.options.FileName).q(1, "Error: {0}", new[] { message });
      }
    }

    /// <summary>
    /// Result codes of LocateCell.
    /// </summary>
    private static int Found = 1;
    private static int NotFound = 2;
    private static int Passed = 3;

    private int LocateCell(int row, int column)
    {
      // The session's current position is checked before the first session.h() call, so a target
      // the session already sits on is Found at once.
      do
      {
        int currentRow = this.session.o();
        int currentColumn = this.session.f();

        // The session is already beyond the target, either on a later row or later in the same
        // row, so the cell has no value.
        if (currentRow > row || currentRow == row && currentColumn > column)
        {
          return Passed;
        }

        if (currentRow == row && currentColumn == column)
        {
          return Found;
        }
      }
      while (session.h());

      return NotFound;
    }
  }
}
