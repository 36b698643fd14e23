using System;
using System.Collections.Generic;
using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// A forward-only cursor over the non-empty cells of one sheet at a time (row by row, left to
  /// right), read through the workbook component: o/T open a file or a stream, f(sheet) selects a
  /// sheet and rewinds, h() moves to the next cell, o()/f() give its row and column, y()/K() its
  /// value, D() its type and y(column) the type of a column; D(name) answers workbook settings.
  /// </summary>
  internal class SessionContext {
    private readonly WorkbookSettingsBridge book;
    private readonly List<int[]> cells = new List<int[]>();
    private int position = -1;
    private string tempFile;

    public SessionContext(object listener, object syncRoot) {
      book = new WorkbookSettingsBridge(listener, syncRoot);
    }

    /// <summary>Opens a workbook file.</summary>
    public void o(string file) { book.SetText(file); }
    /// <summary>Opens a workbook from a stream (through a temporary copy).</summary>
    public void T(Stream stream) {
      tempFile = Path.Combine(Path.GetTempPath(), "evdefen" + Guid.NewGuid().ToString("N") + ".xlsx");
      using (FileStream f = File.Create(tempFile)) stream.CopyTo(f);
      book.SetText(tempFile);
    }
    /// <summary>Closes the workbook.</summary>
    public void T() {
      book.Clear();
      cells.Clear();
      if (tempFile != null && File.Exists(tempFile)) File.Delete(tempFile);
      tempFile = null;
    }

    /// <summary>A workbook setting: Dimension, Use1904, NamedRange=name, or any setting of the component.</summary>
    public string D(string setting) {
      if (AttributeMatcher.EqualsIgnoreCase(setting, "Dimension")) return book.Configure("RefDimension");
      if (AttributeMatcher.EqualsIgnoreCase(setting, "Use1904")) return book.Configure("Use1904Dates");
      return book.Configure(setting);
    }

    /// <summary>Selects a sheet and puts the cursor before its first cell.</summary>
    public void f(string sheet) {
      int count = book.GetOffset();
      for (int i = 0; i < count; i++) {
        book.SetLimit(i);
        if (AttributeMatcher.EqualsIgnoreCase(book.GetFormat(), sheet)) break;
      }
      book.Configure("LoadSelectedSheet");
      book.ResetFlag();
      cells.Clear();
      // "RowCount"/"ColumnCount" are the sheet's capacity; the used range ("RefDimension") bounds the scan.
      string dimension = book.Configure("RefDimension");
      CellRange2 used = new CellRange2(0, 0);
      if (!AttributeMatcher.IsNullOrEmpty(dimension)) CellRange2.ParseReference(dimension, used);
      for (int r = used.firstRow; !AttributeMatcher.IsNullOrEmpty(dimension) && r <= used.lastRow; r++) {
        for (int c = used.firstColumn; c <= used.lastColumn; c++) {
          book.SetRegion(r, c, 1, 1);
          if (!AttributeMatcher.IsNullOrEmpty(book.GetRange())) cells.Add(new[] { r, c });
        }
      }
      position = -1;
    }

    /// <summary>Moves to the next non-empty cell; false at the end of the sheet.</summary>
    public bool h() {
      if (position + 1 >= cells.Count) { position = cells.Count; return false; }
      position++;
      book.SetRegion(cells[position][0], cells[position][1], 1, 1);
      return true;
    }
    public int o() { return position >= 0 && position < cells.Count ? cells[position][0] : -1; }
    public int f() { return position >= 0 && position < cells.Count ? cells[position][1] : -1; }

    public string y() { return book.GetRange(); }
    public string GetRange() { return book.GetRange(); }
    /// <summary>The type of the current cell ("date", "n", "b", "e" or "s").</summary>
    public string D() { return TypeName(book.GetCount()); }
    /// <summary>The type the format of a column gives its cells.</summary>
    public string y(int column) { return TypeName(book.GetStyleIndex(column)); }

    private static string TypeName(int type) {
      switch (type) {
        case 1: return "n";
        case 2: return "b";
        case 4: return "e";
        case 6: return "date";
        default: return "s";
      }
    }
  }
}
