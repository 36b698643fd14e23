using System;
using System.Globalization;
using System.Text;

namespace SharePointConnector {
  /// <summary>
  /// Helpers of the xlsx model: cell references, the codes the styles are kept under, XML text,
  /// numbers and serial dates.
  /// </summary>
  internal static class SpreadsheetHelpers {
    public const float DefaultRowHeight = 15f;
    public const double DefaultColumnWidth = 8.43;

    private static readonly string[] BorderStyles = { "", "thin", "medium", "dashed", "dotted", "thick", "double", "hair",
      "mediumDashed", "dashDot", "mediumDashDot", "dashDotDot", "mediumDashDotDot", "slantDashDot" };
    private static readonly string[] HorizontalAligns = { "", "general", "left", "center", "right", "fill", "justify", "centerContinuous", "distributed" };
    private static readonly string[] VerticalAligns = { "", "top", "center", "bottom", "justify", "distributed" };
    private static readonly string[] Underlines = { "none", "single", "double", "singleAccounting", "doubleAccounting" };
    /// <summary>Cell type codes: 0 shared string, 1 number, 2 boolean, 3 formula string, 4 error, 5 inline string, 6 date.</summary>
    private static readonly string[] CellTypes = { "s", "n", "b", "str", "e", "inlineStr", "d" };

    // ---- text
    public static string FormatWith(string format, string[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }
    public static string IntToText(int value) { return value.ToString(CultureInfo.InvariantCulture); }
    public static string DoubleToText(double value) { return value.ToString("R", CultureInfo.InvariantCulture); }
    public static string EscapeXml(string s) {
      if (s == null) return null;
      StringBuilder sb = new StringBuilder(s.Length);
      foreach (char c in s) {
        switch (c) {
          case '&': sb.Append("&amp;"); break;
          case '<': sb.Append("&lt;"); break;
          case '>': sb.Append("&gt;"); break;
          case '"': sb.Append("&quot;"); break;
          default: sb.Append(c); break;
        }
      }
      return sb.ToString();
    }
    public static string UnescapeXml(string s) {
      if (s == null || s.IndexOf('&') < 0) return s;
      return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
    }
    public static string QuoteSheetName(string name) { return SheetUtils.QuoteSheetName(name); }
    /// <summary>A colour spec "auto=;indexed=;rgb=;tint=;theme=" as an element holding its non-empty parts.</summary>
    public static string BuildStyleXml(string tag, string spec) {
      StringBuilder sb = new StringBuilder("<").Append(tag);
      foreach (string part in (spec ?? "").Split(';')) {
        int eq = part.IndexOf('=');
        if (eq > 0 && eq < part.Length - 1) sb.Append(' ').Append(part.Substring(0, eq)).Append("=\"").Append(EscapeXml(part.Substring(eq + 1))).Append('"');
      }
      return sb.Append(" />").ToString();
    }

    // ---- numbers and dates
    public static int ParseIntOrDefault(string s, int def) { return AttributeMatcher.ParseInt(s, def); }
    public static bool TryParseDouble(string s, double[] result) {
      return s != null && double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result[0]);
    }
    public static bool TryParseNumber(string s) { double[] v = new double[1]; return TryParseDouble(s, v); }
    /// <summary>Reads a date text into a serial number of the 1900 (or 1904) date system.</summary>
    public static bool TryParseDateValue(string text, double[] result, bool date1904) {
      DateTime value;
      if (AttributeMatcher.IsNullOrEmpty(text)) return false;
      if (!DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
          && !DateTime.TryParse(text.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out value)) {
        return false;
      }
      double serial = value.ToOADate();
      // Serials before 1 Mar 1900 sit one day lower, as the 1900 system counts a 29 Feb 1900.
      if (serial < 61) serial--;
      if (date1904) serial -= 1462;
      result[0] = serial;
      return true;
    }
    public static DateTime SerialToDateTime(double serial) { return ExcelHelper.ToDateTime(serial, false); }
    /// <summary>"date", "number", "text" or "general" for a number format code.</summary>
    public static string ClassifyFormat(string formatCode) {
      switch (SheetUtils.ClassifyFormat(formatCode ?? "")) {
        case 6: return "date";
        case 8: return "number";
        case -99: return "general";
        default: return "text";
      }
    }
    public static bool IsDateFormat(string formatCode) { return "date".Equals(ClassifyFormat(formatCode)); }

    // ---- cell types
    public static int ParseCellType(string name) {
      if (AttributeMatcher.IsNullOrEmpty(name) || name == "number" || name == "general") return 1;
      if (name == "date") return 6;
      if (name == "text") return 0;
      int i = Array.IndexOf(CellTypes, name);
      return i < 0 ? 1 : i;
    }
    public static string CellTypeName(int type) { return type >= 0 && type < CellTypes.Length ? CellTypes[type] : "n"; }

    // ---- style codes (0 is "not set")
    public static int ParseBorderStyle(string name) { return IndexOf(BorderStyles, name == "none" ? "" : name); }
    public static string BorderStyleName(int code) { return NameAt(BorderStyles, code); }
    public static int ParseHorizontalAlign(string name) { return IndexOf(HorizontalAligns, name); }
    public static string HorizontalAlignName(int code) { return NameAt(HorizontalAligns, code); }
    public static int ParseVerticalAlign(string name) { return IndexOf(VerticalAligns, name); }
    public static string VerticalAlignName(int code) { return NameAt(VerticalAligns, code); }
    public static int ParseUnderline(string name) { return Math.Max(0, Array.IndexOf(Underlines, name ?? "none")); }
    /// <summary>Italic and bold ("1" when set) as 1 and 2.</summary>
    public static int ParseBoolFlags(string italic, string bold) { return ("1".Equals(italic) ? 1 : 0) + ("1".Equals(bold) ? 2 : 0); }
    /// <summary>Strike and vertical alignment: 0 plain, 1 struck, 2 superscript, 3 subscript, 4 and 5 struck super/subscript.</summary>
    public static int ParseVertAlign(string strike, string vertAlign) {
      bool struck = "1".Equals(strike);
      if ("superscript".Equals(vertAlign)) return struck ? 4 : 2;
      if ("subscript".Equals(vertAlign)) return struck ? 5 : 3;
      return struck ? 1 : 0;
    }
    private static int IndexOf(string[] names, string name) {
      if (AttributeMatcher.IsNullOrEmpty(name)) return 0;
      for (int i = 1; i < names.Length; i++) if (names[i].Equals(name, StringComparison.OrdinalIgnoreCase)) return i;
      return 0;
    }
    private static string NameAt(string[] names, int code) { return code > 0 && code < names.Length ? names[code] : ""; }

    // ---- references (rows and columns counted from 0)
    /// <summary>Packs "B3" into a long: the row in the high 32 bits, the column in the low 32 bits.</summary>
    public static long ParseCellAddress(string reference) { return ExcelHelper.ParseCellReference(reference); }
    /// <summary>The column of a reference such as "AB12" (its letters only).</summary>
    public static int ColumnNameToIndex(string reference) { return (int)ExcelHelper.ParseCellReference(reference ?? ""); }
    public static string ColumnIndexToName(int column) { return ExcelHelper.IndexToColumnName(column); }
    public static string ToCellReference(int row, int column) { return ExcelHelper.IndexToColumnName(column) + (row + 1).ToString(CultureInfo.InvariantCulture); }
    public static string ToRangeReference(int firstRow, int firstColumn, int lastRow, int lastColumn) {
      return ToCellReference(firstRow, firstColumn) + ":" + ToCellReference(lastRow, lastColumn);
    }
    public static long PackIntPair(int high, int low) { return ((long)high << 32) | (uint)low; }
    /// <summary>True when the cell lies inside a sheet of the given row and column counts.</summary>
    public static bool IsInRange(int rowCount, int columnCount, int row, int column) {
      return row >= 0 && column >= 0 && row < rowCount && column < columnCount;
    }
    /// <summary>True when the range is usable: on a sheet, with its corners in order.</summary>
    public static bool IsInvalidRange(CellRange range) {
      return range.SheetIndex() >= 0 && range.FirstRow() >= 0 && range.FirstColumn() >= 0
        && range.FirstRow() <= range.LastRow() && range.FirstColumn() <= range.LastColumn();
    }
    /// <summary>Grows a list with empty slots until index size is addressable.</summary>
    public static void EnsureCapacity(MessageList list, int size) { while (list.o() <= size) list.Add(null); }
  }
}
