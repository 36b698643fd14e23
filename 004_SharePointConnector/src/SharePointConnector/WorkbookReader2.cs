using System;
using System.IO;

namespace SharePointConnector
{
  /// <summary>
  /// Read/write workbook session over the driver; stream input is read-only.
  /// </summary>
  internal class WorkbookReader2 : WorkbookDriver, DriverHandle
  {
    private DriverContext driver;

    private ConnectionOptions options;

    private int columnIndex;

    private int rowIndex;

    private SheetInfo[] sheets;

    private LookupTable<String, String> namedRanges;

    private bool useColumnFormat;

    public WorkbookReader2(DriverContext driver, ConnectionOptions options)
    {
      this.driver = driver;
      this.options = options;
      // SkipTop -1 means type detection uses the column format and not each cell's own type.
      this.useColumnFormat = options.SkipTop == -1;
      this.Initialize();
    }

    public void Open()
    {
      if (options.IncludeCustomNames)
      {
        // A stream is loaded from the stream itself, with an empty file name.
        this.driver.gD((Stream) this.options.Tag);
        this.driver.U("");
      }
      else
      {
        this.driver.U(this.options.NullValueText);
      }
    }

    public void Close()
    {
      this.driver.J("ResetWorkbook");
      this.driver.Dispose();

      // Only the stream that the stream input handed over is closed; close errors are ignored.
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
      // IsReadOnly is filled from "overwrite", so it forces overwrite too.
      this.driver.T(overwrite || this.options.IsReadOnly);
      this.driver.Z(this.options.NullValueText);
    }

    public void CreateSheet(String name)
    {
      this.EnsureWritable();

      // An existing file gets the sheet appended at the end; a new workbook writes at index 0.
      if (StringUtil.Z(options.NullValueText))
      {
        var count = this.driver.q();
        this.driver.p(count);
        this.driver.K(count);
      }
      else
      {
        this.driver.K(0);
      }

      this.driver.h(name);
    }

    public void DeleteSheet(String name)
    {
      this.EnsureWritable();
      this.SelectSheet(name);
      this.driver.i();
    }

    public SheetInfo[] GetSheets()
    {
      // Sheet list cached on first call; later sheet adds or deletes are not seen.
      if (this.sheets == null)
      {
        int count = this.driver.q();
        sheets = new SheetInfo[count];

        for (int index = 0; index < count; index++)
        {
          this.driver.K(index);
          SheetInfo info = new SheetInfo();
          info.Index = this.driver.C();
          info.SheetName = this.driver.x();
          info.IsHidden = !this.driver.o();
          sheets[index] = info;
        }
      }

      return this.sheets;
    }

    public LookupTable<String, String> GetNamedRanges()
    {
      if (namedRanges == null)
      {
        namedRanges = new LookupTable<String, String>();
        String list = this.driver.J("ListNamedRanges");

        if (!StringUtil.DT(list))
        {
          foreach (var entry in StringUtil.NZ(list, ";"))
          {
            String[] parts = StringUtil.NZ(entry, "=");

            // Names whose target contains "#REF!" are dropped.
            if (parts.Length == 2 && !parts[1].Contains("#REF!"))
            {
              String name = StringUtil.DA(parts[0]);
              namedRanges.MI(name, parts[1]);
            }
          }
        }
      }

      return namedRanges;
    }

    public String GetNamedRange(String name)
    {
      return this.driver.J("NamedRange=" + name);
    }

    public String GetDimension()
    {
      return this.driver.J("RefDimension");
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
      String value = this.driver.K();

      // With the ignore-calc-errors option on, error-coded cells read as null.
      if (options.RowScanEnabled && SheetUtils.IsErrorCode(this.driver.D(), value))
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
      else if (StringUtil.gc(options.NullValues, value))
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
        bool isDate = StringUtil.gh(this.driver.J("numberFormatCategory"), "Date&Time");
        String columnType = ExcelHelper.GetSchemaTypeName(this.driver.e(columnIndex), isDate);
        String cellType = ExcelHelper.GetSchemaTypeName(driver.L(), isDate);

        // A numeric cell in a text-formatted column is first formatted with the options culture.
        if (this.useColumnFormat && StringUtil.gh(cellType, "double") && StringUtil.gh(columnType, "string"))
        {
          value = ExcelHelper.FormatNumber(value, options.Culture);
        }

        value = ExcelHelper.FormatValue(value, GetCellType(), Uses1904Dates(), System.Globalization.CultureInfo.InvariantCulture);
      }

      return value;
    }

    public String ReadRawValue()
    {
      String value = driver.G();

      if (options.RowScanEnabled && SheetUtils.IsErrorCode(driver.D(), value))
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
        bool isDate = StringUtil.gh(driver.J("numberFormatCategory"), "Date&Time");
        String columnType = ExcelHelper.GetSchemaTypeName(driver.e(columnIndex), isDate);
        String cellType = ExcelHelper.GetSchemaTypeName(driver.L(), isDate);

        if (this.useColumnFormat && StringUtil.gh(cellType, "double") && StringUtil.gh(columnType, "string"))
        {
          value = ExcelHelper.FormatNumber(value, options.Culture);
        }

        value = ExcelHelper.FormatValue(value, GetCellType(), Uses1904Dates(), System.Globalization.CultureInfo.InvariantCulture);
      }

      return value;
    }

    public String GetCellType()
    {
      return ExcelHelper.GetSchemaTypeName((this.useColumnFormat ? this.driver.e(columnIndex) : this.driver.L()), StringUtil.gh(this.driver.J("numberFormatCategory"), "Date&Time"));
    }

    public void SetRowIndex(int row)
    {
      this.rowIndex = row;
      // Every index change moves the driver to a 1x1 range at the new cell.
      this.driver.D(this.rowIndex, this.columnIndex, 1, 1);
    }

    public void SetColumnIndex(int column)
    {
      this.columnIndex = column;
      this.driver.D(this.rowIndex, this.columnIndex, 1, 1);
    }

    public void WriteValue(String value)
    {
      this.EnsureWritable();
      this.driver.o(value);
    }

    public void WriteCellType(String type)
    {
      this.EnsureWritable();
      this.driver.f(ExcelHelper.GetSchemaTypeCode(type));
    }

    public void WriteFormula(String formula)
    {
      this.EnsureWritable();
      this.driver.y(formula);
    }

    public void WriteColumnFormat(String format)
    {
      this.EnsureWritable();
      this.driver.T(this.columnIndex, format);
    }

    public void Recalculate()
    {
      this.driver.y();
    }

    public void InsertRows(int start, int count)
    {
      this.EnsureWritable();
      this.driver.o(start, count);
    }

    public void InsertColumns(int start, int count)
    {
      this.EnsureWritable();
      this.driver.f(start, count);
    }

    public void DeleteRows(int start, int count)
    {
      this.EnsureWritable();
      this.driver.y(start, count);
    }

    public void DeleteColumns(int start, int count)
    {
      this.EnsureWritable();
      this.driver.D(start, count);
    }

    public void SelectSheet(String name)
    {
      SheetInfo[] infos = GetSheets();
      int selected = -1;

      for (int index = 0; index < infos.Length; index++)
      {
        if (StringUtil.gh(name, infos[index].SheetName))
        {
          selected = index;

          break;
        }
      }

      if (selected == -1)
      {
        throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", new object[] { name });
      }

      // Selection is by position in the cached list, not by the driver's own sheet index.
      this.driver.K(selected);
      this.driver.J("ReadNullAsEmpty=false");
      this.driver.J("LoadSelectedSheet");
    }

    public bool Uses1904Dates()
    {
      try
      {
        return StringUtil.gS(this.driver.J("Use1904Dates"), false);
      }
      catch (Exception)
      {
        return false;
      }
    }

    public void OnFormulaError(int code, String message)
    {
      if (!StringUtil.DT(options.FileName))
      {
        LogManager.p(options.FileName).q(3, "Formula Error: {0}", new[] { message });
      }
    }

    public void OnCustomFunction(String name, String parameter, String[] arguments)
    {
      if (!StringUtil.DT(options.FileName))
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
      this.driver.D((DriverHandle) this);
      // DeleteOnSave is the inverse of the "CloseFile" option.
      this.driver.J("DeleteOnSave=" + (!options.IgnoreCalcErrors));
      this.SetLoadAllSheets(options.ColumnStyle);
      this.SetIgnoreCalculationErrors(options.RowScanEnabled);
    }

    private void SetLoadAllSheets(bool enabled)
    {
      if (enabled)
      {
        this.driver.J("LoadAllSheet=true");
      }
      else
      {
        this.driver.J("LoadAllSheet=false");
      }
    }

    private void SetIgnoreCalculationErrors(bool enabled)
    {
      if (enabled)
      {
        this.driver.J("IgnoreCalculationErrors=true");
      }
      else
      {
        this.driver.J("IgnoreCalculationErrors=false");
      }
    }
  }
}
