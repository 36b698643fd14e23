using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The temporary (#TEMP) tables of one connection: each name (compared without case) holds its
  /// rows as records. The batch operations read a table whole (ReadRows) or row by row (Open).
  /// </summary>
  internal class TableStorage {
    private readonly Dictionary<string, List<JsonNodeBuilder>> tables = new Dictionary<string, List<JsonNodeBuilder>>(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> overwriting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The rows of the named table; an unknown table is an error.</summary>
    public JsonNodeBuilder[] ReadRows(string name) {
      lock (tables) {
        List<JsonNodeBuilder> rows;
        if (name == null || !tables.TryGetValue(name, out rows)) {
          throw new EngineException(500, "The temporary table " + name + " does not exist.");
        }
        return rows.ToArray();
      }
    }

    /// <summary>Lets SetProperty replace the rows of the named table (null: of every table) instead of adding to them.</summary>
    public void EnableOverWriting(string name) {
      lock (tables) overwriting.Add(name ?? "");
    }

    /// <summary>Stores a record as a row of the named table: the table's only row when it may be overwritten, else one more.</summary>
    public void SetProperty(string name, JsonNodeBuilder row) {
      lock (tables) {
        List<JsonNodeBuilder> rows;
        if (!tables.TryGetValue(name, out rows) || overwriting.Contains("") || overwriting.Contains(name)) tables[name] = rows = new List<JsonNodeBuilder>();
        rows.Add(row);
      }
    }

    /// <summary>Makes the rows the named table's rows.</summary>
    public void Put(string name, IEnumerable<JsonNodeBuilder> rows) {
      lock (tables) tables[name] = new List<JsonNodeBuilder>(rows);
    }

    /// <summary>A reader over the rows of the table.</summary>
    public TempTableReader Open(SqlTable table) {
      return new TempTableReader(ReadRows(table.GetName()));
    }
  }
}
