using System;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// A forward-only reader over the rows of a temporary table. The columns are the attribute names
  /// of the rows in the order they first appear.
  /// </summary>
  internal class TempTableReader {
    private readonly JsonNodeBuilder[] rows;
    private readonly List<string> columns = new List<string>();
    private int position = -1;

    public TempTableReader(JsonNodeBuilder[] rows) {
      this.rows = rows ?? new JsonNodeBuilder[0];
      foreach (JsonNodeBuilder row in this.rows) {
        foreach (string name in row.GetAttributeNames()) {
          if (columns.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase)) < 0) columns.Add(name);
        }
      }
    }

    public int GetRowCount() { return rows.Length; }

    /// <summary>The position of the named column (without case); an unknown column is an error.</summary>
    public int GetOrdinal(string name) {
      int index = columns.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
      if (index < 0) throw new IndexOutOfRangeException("The column " + name + " is not in the temporary table.");
      return index;
    }

    /// <summary>Moves to the next row; false after the last.</summary>
    public bool Read() {
      if (position >= rows.Length) return false;
      position++;
      return position < rows.Length;
    }

    public string GetString(int ordinal) { return rows[position].GetAttribute(columns[ordinal]); }
  }
}
