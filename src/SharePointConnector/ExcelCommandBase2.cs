/*
 * Shared helpers for the Excel commands: turning connection inputs into ConnectionOptions,
 * checking the file version, resolving sheet and range references, mapping column names to
 * indexes, writing rows through a RangeCursor and copying a workbook to a temporary file. Commands
 * call BuildOptions first, pass the options to WorkbookSessions to get a session, and use
 * OpenSheet to reach a SheetHandle. The "handle" input, kept in options.SheetName, is the key
 * commands check with WorkbookSessions.IsCached before closing a session. Host is one static cache
 * shared by all commands.
 */
using System;
using System.Globalization;

namespace SharePointConnector
{
  internal class ExcelCommandBase2
  {
    /// <summary>
    /// Compared with the lowercased file extension when version is AUTO.
    /// </summary>
    public static String[] Extensions = new[] { ".xlsx", ".xlsm" };
    protected static SheetProviderCache Host = new SheetProviderCache();

    protected static bool IsVersionSupported(ConnectionContext context)
    {
      String handle = context.GetInput("handle");

      // A workbook already cached under the handle, or stream input, skips the file checks.
      if (!AttributeMatcher.IsNullOrEmpty(handle) && WorkbookSessions.IsCached(handle))
      {
        return true;
      }

      if (ExcelCommandBase2.IsStreamInput(context))
      {
        return true;
      }

      var version = ExcelCommandBase2.GetOrDefault(context, "version", "AUTO");
      var extension = AttributeMatcher.U(context.GetInput("file"));

      if (AttributeMatcher.IsNullOrEmpty(extension))
      {
        throw ExcelMessages.CreateException("ExcelException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", System.Array.Empty<object>());
      }

      // Version "2007" is accepted for any extension. "AUTO", the default, needs an extension
      // listed in Extensions, compared lowercased. Any other version, such as "2010", returns
      // false and the caller throws.
      bool supported = version.CompareTo("2007") == 0;

      if (!supported && version.CompareTo("AUTO") == 0)
      {
        supported = extension != null && System.Array.IndexOf<String>(ExcelCommandBase2.Extensions, extension.ToLower()) > -1;
      }

      return supported;
    }

    /// <summary>
    /// True when the rows are read from a copy (WriteCopy): with Recalculate (the default) the formulas are evaluated
    /// on read, and with buffered changes the workbook open under the connection's handle holds changes the file
    /// does not have yet.
    /// </summary>
    protected static bool ReadsCopy(ConnectionContext c) {
      return !IsStreamInput(c) && (AttributeMatcher.ToBoolean(c.GetInput("recalculate"), true) || WorkbookSessions.IsCached(c.GetInput("handle")));
    }

    /// <summary>Writes the workbook (the one open under the handle, else the file), recalculated when asked, to a temporary file.</summary>
    protected static string WriteCopy(ConnectionContext c, string file) {
      ConnectionOptions options = BuildOptions(c);
      // In ConnectionOptions, NullValueText carries the workbook path; here it is set to the given
      // file.
      options.NullValueText = file;
      WorkbookSession2 session = WorkbookSessions.Open(options, false);
      // A fresh GUID name in the system temp folder; the caller receives this path and owns the
      // file.
      string copy = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
      try {
        session.Open();
        // The sheet read is loaded (and so recalculated) in the workbook.
        SheetReference range = SheetReference.Parse(c.GetInput("sheet"));
        // When the sheet input does not parse to a SheetReference, the raw input is passed to
        // OpenSheet.
        OpenSheet(session, range == null ? c.GetInput("sheet") : range.SheetName).Rewind();
        if (AttributeMatcher.ToBoolean(c.GetInput("recalculate"), true)) {
          session.Recalculate();
        }
        // The path points at the copy only for the Save and is restored in finally, so a session
        // cached under the handle keeps its own file path.
        string opened = session.GetOptions().NullValueText;
        session.GetOptions().NullValueText = copy;
        try {
          session.Save(true);
        } finally {
          session.GetOptions().NullValueText = opened;
        }
      } finally {
        if (!WorkbookSessions.IsCached(options.SheetName)) {
          session.Close();
        }
      }
      return copy;
    }

    protected static bool IsStreamInput(ConnectionContext context)
    {
      // Stream input arrives as the "file" object, not as the "file" text input.
      return context.GetObject("file") is System.IO.Stream;
    }

    /// <summary>
    /// Renames duplicates in place, ignoring case, by appending the smallest free number: ["Name",
    /// "name", "NAME"] becomes ["Name", "name1", "NAME2"]. Each header must be non-null, since
    /// ToLower is called on it.
    /// </summary>
    protected static String[] MakeHeadersUnique(String[] headers)
    {
      var seen = new SimpleMap<String, String>();

      for (int index = 0; index < headers.Length; index++)
      {
        var header = headers[index];
        var key = header.ToLower();
        int suffix = 0;

        while (seen.Contains(key))
        {
          key = header.ToLower() + ++suffix;
        }

        if (suffix > 0)
        {
          header += suffix;
        }

        headers[index] = header;
        seen.Store(header.ToLower(), "");
      }

      return headers;
    }

    protected static ConnectionOptions BuildOptions(ConnectionContext context)
    {
      var options = new ConnectionOptions();
      ExcelCommandBase2.ApplyHeaderLocation(context, options);
      ExcelCommandBase2.ApplyTypeDetection(context, options);
      var file = context.GetObject("file");

      // For a stream, IncludeCustomNames is true and Tag holds the stream; for a file,
      // NullValueText holds the path from the "file" input. Both readers branch on
      // IncludeCustomNames.
      if (file is System.IO.Stream)
      {
        options.IncludeCustomNames = true;
        options.NullValueText = null;
        options.Tag = file;
      }
      else
      {
        options.IncludeCustomNames = false;
        options.NullValueText = context.GetInput("file");
        options.Tag = null;
      }

      // SheetName holds the "handle" input, the key the commands pass to
      // WorkbookSessions.IsCached.
      options.SheetName = context.GetInput("handle");
      // IgnoreCalcErrors comes from "CloseFile" (default true) and IsReadOnly from "overwrite"
      // (default false). WorkbookReader2 uses them for DeleteOnSave and for the Save flag.
      options.IgnoreCalcErrors = AttributeMatcher.ToBoolean(context.GetInput("CloseFile"), true);
      options.FileName = ExcelCommandBase2.GetOrDefault(context, "logfile", "");
      options.IsReadOnly = AttributeMatcher.ToBoolean(context.GetInput("overwrite"), false);
      options.EnableOleDb = false;
      options.ShowEmptyRows = false;
      var emptyValueMode = context.GetInput("emptyvaluemode");

      // emptyvaluemode readasnull sets EnableOleDb and nullvaluemode readasempty sets
      // ShowEmptyRows. Under these flags the readers turn "" into null and null into "".
      if (!AttributeMatcher.IsNullOrEmpty(emptyValueMode) && emptyValueMode.ToLower().Equals("readasnull"))
      {
        options.EnableOleDb = true;
      }

      var nullValueMode = context.GetInput("nullvaluemode");

      if (!AttributeMatcher.IsNullOrEmpty(nullValueMode) && nullValueMode.ToLower().Equals("readasempty"))
      {
        options.ShowEmptyRows = true;
      }

      // RowScanEnabled comes from "ignorecalcerror"; in WorkbookReader2 it drops error-code values
      // and sets IgnoreCalculationErrors.
      options.RowScanEnabled = AttributeMatcher.ToBoolean(context.GetInput("ignorecalcerror"), false);

      options.ColumnStyle = false;

      // ColumnStyle sets LoadAllSheet in WorkbookReader2; CreateCommand and AddSheetCommand force
      // it on.
      if (AttributeMatcher.ToBoolean(context.GetInput("hascrosssheetreferences"), false))
      {
        options.ColumnStyle = true;
      }

      // ResolveCulture is always given "Current", so Culture is the current thread's culture.
      options.Culture = ExcelCommandBase2.ResolveCulture("Current", CultureInfo.InvariantCulture);
      options.MetadataFile = context.GetInput("Dimension");
      options.NullValues = AttributeMatcher.DA(context.GetInput("NullValues"), ',');
      return options;
    }

    /// <summary>
    /// An entry without a value is stored under "default_property_key_name" with its name as the
    /// value, so a bare "top" becomes the default setting. Empty text gives an empty map.
    /// </summary>
    protected static ValueMap<String, String> ParseNameValues(String text)
    {
      var values = new ValueMap<String, String>();

      if (AttributeMatcher.IsNullOrEmpty(text))
      {
        return values;
      }

      var names = new ObjectList();
      var settings = new ObjectList();
      AttributeMatcher.JV(text, names, settings);

      for (int index = 0; index < names.o(); index++)
      {
        String name = AttributeMatcher.Dl((String)names.T(index));
        String value = (String)settings.T(index);

        if (AttributeMatcher.IsNullOrEmpty(value))
        {
          values.MI("default_property_key_name", name);
        }
        else
        {
          values.MI(name, value);
        }
      }

      return values;
    }

    protected static ItemList<ColumnInfo3> ReadTable(ConnectionContext context, String sheet)
    {
      WorkbookSession2 session = null;

      try
      {
        // The session comes from CreateSession rather than Open and is closed in finally, whether
        // or not a handle is set.
        session = WorkbookSessions.CreateSession(ExcelCommandBase2.BuildOptions(context), false);
        session.Open();
        return ExcelCommandBase2.OpenSheet(session, sheet).GetColumns();
      }
      finally
      {
        if (session != null)
        {
          session.Close();
        }
      }
    }

    /// <summary>
    /// Aligns ";"-separated name and value lists with columns by case-insensitive name: columns [A,
    /// B, C], names "c;a" and values "3;1" give ["1", null, "3"]. Unmatched names are skipped, and
    /// values must have at least as many parts as names.
    /// </summary>
    protected static String[] MapValues(String[] columns, String names, String values)
    {
      var result = new String[columns.Length];

      if (!AttributeMatcher.IsNullOrEmpty(names))
      {
        String[] nameParts = AttributeMatcher.Split(names, ";");
        String[] valueParts = AttributeMatcher.Split(values, ";");

        if (nameParts == null)
        {
          return result;
        }

        for (int index = 0; index < nameParts.Length; index++)
        {
          String name = nameParts[index];

          for (int column = 0; column < columns.Length; column++)
          {
            if (AttributeMatcher.EqualsIgnoreCase(name, columns[column]))
            {
              result[column] = valueParts[index];

              break;
            }
          }
        }
      }

      return result;
    }

    protected static int[] GetColumnIndexes(SheetHandle sheet, String[] names)
    {
      // A null list gives no indexes; matched names take the ColumnInfo's ColumnIndex.
      if (names == null)
      {
        return new int[0];
      }

      var columns = sheet.GetColumns();
      var indexes = new int[names.Length];
      bool found = false;

      for (int index = 0; index < names.Length; index++)
      {
        found = false;

        for (int column = 0; column < columns.D(); column++)
        {
          var info = columns.T(column);

          if (AttributeMatcher.EqualsIgnoreCase(info.SheetColumnName, names[index]))
          {
            indexes[index] = info.ColumnIndex;
            found = true;

            break;
          }
        }

        // Unmatched names fall back to a sheet lookup, except "RowId", which is no cell: -1, the
        // index WriteRow skips.
        if (!found && !AttributeMatcher.EqualsIgnoreCase("RowId", names[index]))
        {
          indexes[index] = sheet.IndexOfColumn(names[index]);
        }
        else if (!found)
        {
          indexes[index] = -1;
        }
      }

      return indexes;
    }

    protected static String NewToken()
    {
      // Hex text of the hash code of a new GUID, at most eight digits; a negative hash prints in
      // two's-complement form, such as "ffffffff" for -1.
      return System.Guid.NewGuid().GetHashCode().ToString("x");
    }

    protected static String[] ReadHeaders(ConnectionContext context, String name)
    {
      var settings = context.GetInput();
      int count = settings.jlk(name);
      var headers = new String[count];

      for (int index = 0; index < count; index++)
      {
        var value = settings.Get(name, index);

        // Positions holding NoValueMarker.Value, compared by reference, stay null in the result.
        if (NoValueMarker.Value != (object)value)
        {
          headers[index] = settings.Get(name, index);
        }
      }

      return headers;
    }

    /// <summary>
    /// Returns [sheet, range]. "Data#A1:C5" splits at the first '#' into ["Data", "A1:C5"]. A name
    /// without '#' is resolved as a defined name, so a reference like "Data!$A$1:$B$4" gives
    /// ["Data", "A1:B4"], with the sheet part unquoted and '$' removed. If the name does not
    /// resolve to text with '!' after its first character, the whole name is the sheet and the
    /// range is empty.
    /// </summary>
    protected static String[] SplitSheetRef(WorkbookSession2 session, String name)
    {
      var sheet = name;
      String range = "";
      int position = -1;

      if ((position = name.IndexOf('#')) > -1)
      {
        sheet = StringHelper.Substring(name, 0, position);
        range = StringHelper.Substring(name, position + 1);
      }
      else
      {
        String reference = session.ResolveName(name);

        if (!AttributeMatcher.IsNullOrEmpty(reference))
        {
          position = reference.IndexOf("!");

          if (position > 0)
          {
            sheet = StringHelper.Substring(reference, 0, position);
            sheet = SheetUtils.UnquoteSheetName(sheet);
            range = AttributeMatcher.Replace(StringHelper.Substring(reference, position + 1), "$", "");
          }
        }
      }

      return new[] { sheet, range };
    }

    protected static SheetHandle OpenSheet(WorkbookSession2 session, String name)
    {
      var parts = ExcelCommandBase2.SplitSheetRef(session, name);
      var sheetName = parts[0];
      var sheet = session.GetSheet(sheetName);

      // SetRange is called only for a non-empty range.
      if (!AttributeMatcher.IsNullOrEmpty(parts[1]))
      {
        sheet.SetRange(parts[1]);
      }

      return sheet;
    }

    protected static int Increment(int value)
    {
      return value + 1;
    }

    /// <summary>
    /// Converts a 1-based row id to a 0-based row, as DeleteRowsCommand uses it.
    /// </summary>
    protected static int Decrement(int value)
    {
      return value - 1;
    }

    protected void WriteRow(RangeCursor cursor, int row, int[] columns, String[] values, String[] types, bool allowFormulas)
    {
      cursor.SetRow(row);

      for (int index = 0; index < columns.Length; index++)
      {
        // A column index of -1 marks a name with no cell, such as RowId, and is skipped.
        if (columns[index] != -1)
        {
          cursor.SetColumn(columns[index]);

          // With allowFormulas, a value starting with "=" is written as a formula without that
          // sign: "=SUM(A1:A3)" becomes "SUM(A1:A3)". A null value goes to the typed branch.
          if (values[index] != null && values[index].StartsWith("=") & allowFormulas)
          {
            cursor.SetCellFormula(values[index].Substring(1));
          }
          else
          {
            String type;

            if (types != null && types.Length > index)
            {
              // An unparsable type code becomes 16, which maps to "string"; missing types also
              // give "string".
              type = ExcelCommandBase2.ToCellTypeName(AttributeMatcher.ParseInt(types[index], 16));
            }
            else
            {
              type = "string";
            }

            cursor.SetCellType(type);
            cursor.SetCellValue(values[index]);
          }
        }
      }
    }

    protected static String GetOrDefault(ConnectionContext context, String name, String defaultValue)
    {
      var value = context.GetInput(name);

      if (AttributeMatcher.IsNullOrEmpty(value))
      {
        value = defaultValue;
      }

      return value;
    }

    private static void ApplyHeaderLocation(ConnectionContext context, ConnectionOptions options)
    {
      // The default "NONE" parses to a default entry of "none": vertical, no header.
      var locations = ExcelCommandBase2.ParseNameValues(ExcelCommandBase2.GetOrDefault(context, "headerlocation", "NONE"));
      IDataValueProvider keys = locations.f();
      options.DimensionText = "vertical";
      options.UseHeader = false;
      options.TypeOverrides = new ValueMap<String, bool>();
      options.HeaderNames = new ValueMap<String, String>();

      // Each recognised location sets a direction and whether a header exists: top is vertical
      // with a header, none is vertical without one, left is horizontal with one, and nonevertical
      // is horizontal without one. Any other text stays vertical without a header. The default key
      // sets DimensionText and UseHeader; other keys go by name into TypeOverrides and
      // HeaderNames.
      while (keys.HasValue())
      {
        String key = AttributeMatcher.DA((String)keys.GetValue());

        if (locations.ContainsKey(key))
        {
          String location = locations.D(key).ToLower();
          bool hasHeader = false;
          var direction = "vertical";

          if (location.CompareTo("top") == 0)
          {
            direction = "vertical";
            hasHeader = true;
          }
          else if (location.CompareTo("none") == 0)
          {
            direction = "vertical";
            hasHeader = false;
          }
          else if (location.CompareTo("left") == 0)
          {
            direction = "horizontal";
            hasHeader = true;
          }
          else if (location.CompareTo("nonevertical") == 0)
          {
            direction = "horizontal";
            hasHeader = false;
          }

          if (AttributeMatcher.EqualsIgnoreCase("default_property_key_name", key))
          {
            options.DimensionText = direction;
            options.UseHeader = hasHeader;
          }
          else
          {
            options.TypeOverrides.MI(key, hasHeader);
            options.HeaderNames.MI(key, direction);
          }
        }
      }
    }

    private static void ApplyTypeDetection(ConnectionContext context, ConnectionOptions options)
    {
      // SkipTop -1 means column-format detection and is the default. "none" gives 0, and "rowscan"
      // reads rowScandepth, which also gives -1 when missing or unparsable, the same value as
      // column-format.
      options.SkipTop = -1;
      String scheme = ExcelCommandBase2.GetOrDefault(context, "typedetectionscheme", "");

      if (!AttributeMatcher.IsNullOrEmpty(scheme))
      {
        if (AttributeMatcher.EqualsIgnoreCase(scheme, "none"))
        {
          options.SkipTop = 0;
        }
        else if (AttributeMatcher.EqualsIgnoreCase(scheme, "rowscan"))
        {
          options.SkipTop = AttributeMatcher.ParseInt(context.GetInput("rowScandepth"), -1);
        }
        else if (AttributeMatcher.EqualsIgnoreCase(scheme, "columnformat"))
        {
          options.SkipTop = -1;
        }
      }
    }

    private static CultureInfo ResolveCulture(String name, CultureInfo fallback)
    {
      if (!AttributeMatcher.IsNullOrEmpty(name))
      {
        if (StringHelper.EqualsIgnoreCase(name, "Current"))
        {
          return System.Globalization.CultureInfo.CurrentCulture;
        }

        if (name.ToLowerInvariant().Equals("invariant"))
        {
          return CultureInfo.InvariantCulture;
        }

        // Any other name goes to CultureInfo, which throws CultureNotFoundException for an unknown
        // culture.
        return new System.Globalization.CultureInfo(name);
      }

      return fallback;
    }

    private static String ToCellTypeName(int code)
    {
      String name;

      // Codes not listed map to "string", the same as 16.
      switch (code)
      {
        case 16:
          name = "string";
          break;
        case 2:
        case 7:
        case 8:
        case 10:
        case 11:
        case 12:
        case 15:
          name = "double";
          break;
        case 3:
          name = "bool";
          break;
        case 5:
        case 6:
        case 17:
          name = "datetime";
          break;
        default:
          name = "string";
          break;
      }

      return name;
    }
  }
}
