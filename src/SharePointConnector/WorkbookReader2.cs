/*
 * Reads and edits workbooks through a WorkbookSettingsBridge, sending most settings as
 * "Name=value" text through Configure and moving to cells with SetRegion. The constructor
 * registers the reader as the bridge's listener and applies options from
 * ExcelCommandBase2.BuildOptions. Open then loads either the stream in Tag or the file path in
 * NullValueText. Callers select a sheet, set the row and column indexes, and read or write the
 * single cell at that position. Stream input is read-only: each save, sheet-creation, delete,
 * insert and write method first calls EnsureWritable.
 */
using System;
using System.IO;

namespace SharePointConnector
{
  internal class WorkbookReader2 : WorkbookDriver, IConfigListener
  {
    private WorkbookSettingsBridge driver;

    private ConnectionOptions options;

    private int columnIndex;

    private int rowIndex;

    private SheetInfo[] sheets;

    private ValueMap<String, String> namedRanges;

    /// <summary>
    /// True for column-format type detection (SkipTop -1); types then come from the column's style
    /// rather than from the cell.
    /// </summary>
    private bool useColumnFormat;

    public WorkbookReader2(WorkbookSettingsBridge driver, ConnectionOptions options)
    {
      this.driver = driver;
      this.options = options;
      this.useColumnFormat = options.SkipTop == -1;
      this.Initialize();
    }

    public void Open()
    {
      if (options.IncludeCustomNames)
      {
        this.driver.Apply(new ByteSource2((Stream) this.options.Tag));
        // With a stream, the text is set to "" rather than to a path.
        this.driver.SetText("");
      }
      else
      {
        this.driver.SetText(this.options.NullValueText);
      }
    }

    public void Close()
    {
      this.driver.Configure("ResetWorkbook");
      this.driver.Clear();

      // Stream input is closed here, and any exception from closing it is swallowed.
      if (this.options.IncludeCustomNames)
      {
        var stream = (Stream) this.options.Tag;

        try
        {
          stream.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    public void Save(bool overwrite)
    {
      this.EnsureWritable();
      // IsReadOnly holds the "overwrite" input, so either the argument or that input turns the
      // flag on.
      this.driver.SetEnabled(overwrite || this.options.IsReadOnly);
      this.driver.SetDescription(this.options.NullValueText);
    }

    public void CreateSheet(String name)
    {
      this.EnsureWritable();

      if (AttributeMatcher.Z(options.NullValueText))
      {
        var count = this.driver.GetOffset();
        this.driver.SetDepth(count);
        this.driver.SetLimit(count);
      }
      else
      {
        this.driver.SetLimit(0);
      }

      this.driver.SetFormat(name);
      // Drops the cached sheet list so GetSheets reads it again.
      this.sheets = null;
    }

    public void DeleteSheet(String name)
    {
      this.EnsureWritable();
      // SelectSheet throws for an unknown name, so a missing sheet fails before ApplyOrdinal.
      this.SelectSheet(name);
      this.driver.ApplyOrdinal();
      this.sheets = null;
    }

    public SheetInfo[] GetSheets()
    {
      // Sheet list cached on first call; CreateSheet and DeleteSheet drop it.
      if (this.sheets == null)
      {
        int count = this.driver.GetOffset();
        sheets = new SheetInfo[count];

        for (int index = 0; index < count; index++)
        {
          // Building the list calls SetLimit for each sheet, leaving the last index set;
          // SelectSheet calls SetLimit again after reading the list.
          this.driver.SetLimit(index);
          SheetInfo info = new SheetInfo();
          info.Index = this.driver.GetOrdinal();
          info.SheetName = this.driver.GetFormat();
          // A sheet counts as hidden when IsEnabled is false.
          info.IsHidden = !this.driver.IsEnabled();
          sheets[index] = info;
        }
      }

      return this.sheets;
    }

    public ValueMap<String, String> GetNamedRanges()
    {
      // Built once per reader from "name=ref" entries separated by ";". Entries that do not split
      // into exactly two parts, or whose reference contains "#REF!", are dropped.
      if (namedRanges == null)
      {
        namedRanges = new ValueMap<String, String>();
        String list = this.driver.Configure("ListNamedRanges");

        if (!AttributeMatcher.IsNullOrEmpty(list))
        {
          foreach (var entry in AttributeMatcher.Split(list, ";"))
          {
            String[] parts = AttributeMatcher.Split(entry, "=");

            if (parts.Length == 2 && !parts[1].Contains("#REF!"))
            {
              String name = AttributeMatcher.DA(parts[0]);
              namedRanges.MI(name, parts[1]);
            }
          }
        }
      }

      return namedRanges;
    }

    public String GetNamedRange(String name)
    {
      return this.driver.Configure("NamedRange=" + name);
    }

    public String GetDimension()
    {
      return this.driver.Configure("RefDimension");
    }

    public int GetColumnIndex()
    {
      return this.columnIndex;
    }

    public int GetRowIndex()
    {
      return rowIndex;
    }

    public String ReadValue(String type)
    {
      String value = this.driver.GetRange();

      // With ignorecalcerror set, a value that SheetUtils.IsErrorCode flags is read as missing.
      if (options.RowScanEnabled && SheetUtils.IsErrorCode(this.driver.GetLocation(), value))
      {
        value = null;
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
      else if (AttributeMatcher.gc(options.NullValues, value))
      {
        if (options.ShowEmptyRows)
        {
          value = "";
        }
        else
        {
          value = null;
        }
      }
      else
      {
        bool isDate = AttributeMatcher.EqualsIgnoreCase(this.driver.Configure("numberFormatCategory"), "Date&Time");
        String columnType = ExcelHelper.GetSchemaTypeName(this.driver.GetStyleIndex(columnIndex), isDate);
        String cellType = ExcelHelper.GetSchemaTypeName(driver.GetCount(), isDate);

        // Under column-format detection, a number in a column styled as text is reformatted with
        // options.Culture before the final formatting.
        if (this.useColumnFormat && AttributeMatcher.EqualsIgnoreCase(cellType, "double") && AttributeMatcher.EqualsIgnoreCase(columnType, "string"))
        {
          value = ExcelHelper.FormatNumber(value, options.Culture);
        }

        // Final formatting uses the type from GetCellType and the workbook's date setting, with
        // the invariant culture.
        value = ExcelHelper.FormatValue(value, GetCellType(), Uses1904Dates(), System.Globalization.CultureInfo.InvariantCulture);
      }

      return value;
    }

    public String ReadRawValue()
    {
      String value = driver.GetRange();

      if (options.RowScanEnabled && SheetUtils.IsErrorCode(driver.GetLocation(), value))
      {
        value = null;
      }

      if (value == null)
      {
        if (options.ShowEmptyRows)
        {
          value = "";
        }
      }
      else if (value.Trim().Equals(""))
      {
        if (options.EnableOleDb)
        {
          value = null;
        }
      }
      else
      {
        bool isDate = AttributeMatcher.EqualsIgnoreCase(driver.Configure("numberFormatCategory"), "Date&Time");
        String columnType = ExcelHelper.GetSchemaTypeName(driver.GetStyleIndex(columnIndex), isDate);
        String cellType = ExcelHelper.GetSchemaTypeName(driver.GetCount(), isDate);

        if (this.useColumnFormat && AttributeMatcher.EqualsIgnoreCase(cellType, "double") && AttributeMatcher.EqualsIgnoreCase(columnType, "string"))
        {
          value = ExcelHelper.FormatNumber(value, options.Culture);
        }

        value = ExcelHelper.FormatValue(value, GetCellType(), Uses1904Dates(), System.Globalization.CultureInfo.InvariantCulture);
      }

      return value;
    }

    public String GetCellType()
    {
      // The type code comes from the column's style under column-format detection and from the
      // cell otherwise; a number-format category of "Date&Time" is passed as the date flag.
      return ExcelHelper.GetSchemaTypeName((this.useColumnFormat ? this.driver.GetStyleIndex(columnIndex) : this.driver.GetCount()), AttributeMatcher.EqualsIgnoreCase(this.driver.Configure("numberFormatCategory"), "Date&Time"));
    }

    public void SetRowIndex(int row)
    {
      this.rowIndex = row;
      // Both setters point the bridge at the 1x1 region at the current row and column, so a read
      // after either one sees that cell.
      this.driver.SetRegion(this.rowIndex, this.columnIndex, 1, 1);
    }

    public void SetColumnIndex(int column)
    {
      this.columnIndex = column;
      this.driver.SetRegion(this.rowIndex, this.columnIndex, 1, 1);
    }

    public void WriteValue(String value)
    {
      this.EnsureWritable();
      // SetRange stores the value as it is (Workbook.SetActiveCellFormula -> Worksheet.SetRangeValue).
      this.driver.SetRange(value);
    }

    public void WriteCellType(String type)
    {
      this.EnsureWritable();
      this.driver.SetIndex(ExcelHelper.GetSchemaTypeCode(type));
    }

    public void WriteFormula(String formula)
    {
      this.EnsureWritable();
      // SetTitle gives the text to the formula engine (Workbook.FillActiveRange -> SheetEngine.SetCellText).
      this.driver.SetTitle(formula);
    }

    public void WriteColumnFormat(String format)
    {
      this.EnsureWritable();
      // The format applies to the current column, not the current cell.
      this.driver.SetCell(this.columnIndex, format);
    }

    public void Recalculate()
    {
      this.driver.ResetFlag();
    }

    public void InsertRows(int start, int count)
    {
      this.EnsureWritable();
      this.driver.SetBounds(start, count);
    }

    public void InsertColumns(int start, int count)
    {
      this.EnsureWritable();
      this.driver.SetExtent(start, count);
    }

    public void DeleteRows(int start, int count)
    {
      this.EnsureWritable();
      this.driver.SetLimits(start, count);
    }

    public void DeleteColumns(int start, int count)
    {
      this.EnsureWritable();
      this.driver.SetSpan(start, count);
    }

    public void SelectSheet(String name)
    {
      SheetInfo[] infos = GetSheets();
      int selected = -1;

      for (int index = 0; index < infos.Length; index++)
      {
        // Sheet names match ignoring case; the first match wins.
        if (AttributeMatcher.EqualsIgnoreCase(name, infos[index].SheetName))
        {
          selected = index;

          break;
        }
      }

      if (selected == -1)
      {
        throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", new object[] { name });
      }

      this.driver.SetLimit(selected);
      this.driver.Configure("ReadNullAsEmpty=false");
      this.driver.Configure("LoadSelectedSheet");
    }

    public bool Uses1904Dates()
    {
      try
      {
        // Any exception while asking for the date setting gives false.
        return AttributeMatcher.ToBoolean(this.driver.Configure("Use1904Dates"), false);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// The listener calls are forwarded to the public handlers below.
    /// </summary>
    void IConfigListener.Notify(int code, String message) { this.OnFormulaError(code, message); }
    void IConfigListener.Dispatch(String name, String arguments, String[] result) { this.OnCustomFunction(name, arguments, result); }

    public void OnFormulaError(int code, String message)
    {
      // Formula errors and custom-function calls are logged only when a log file name is set; the
      // result array of a custom function is left unchanged.
      if (!AttributeMatcher.IsNullOrEmpty(options.FileName))
      {
        LogManager.p(options.FileName).q(3, "Formula Error: {0}", new[] { message });
      }
    }

    public void OnCustomFunction(String name, String parameter, String[] arguments)
    {
      if (!AttributeMatcher.IsNullOrEmpty(options.FileName))
      {
        LogManager.p(options.FileName).q(3, "Custom function: {0}, function parameter: {1}", new[] { name, parameter });
      }
    }

    private void EnsureWritable()
    {
      if (options.IncludeCustomNames)
      {
        throw ExcelMessages.CreateException("ExcelException", "The stream data could not be modified", System.Array.Empty<object>());
      }
    }

    private void Initialize()
    {
      this.driver.SetListener(this);
      // IgnoreCalcErrors holds the "CloseFile" input, default true, so DeleteOnSave is false
      // unless CloseFile is false.
      this.driver.Configure("DeleteOnSave=" + (!options.IgnoreCalcErrors));
      // LoadAllSheet follows ColumnStyle (hascrosssheetreferences, or forced by the create and
      // sheet commands), and IgnoreCalculationErrors follows RowScanEnabled (ignorecalcerror).
      this.SetLoadAllSheets(options.ColumnStyle);
      this.SetIgnoreCalculationErrors(options.RowScanEnabled);
    }

    private void SetLoadAllSheets(bool enabled)
    {
      if (enabled)
      {
        this.driver.Configure("LoadAllSheet=true");
      }
      else
      {
        this.driver.Configure("LoadAllSheet=false");
      }
    }

    private void SetIgnoreCalculationErrors(bool enabled)
    {
      if (enabled)
      {
        this.driver.Configure("IgnoreCalculationErrors=true");
      }
      else
      {
        this.driver.Configure("IgnoreCalculationErrors=false");
      }
    }
  }
}
