using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// Builds the result sets a statement returns without asking its data access: w() takes the
  /// columns and rows, T() makes the result set of them.
  /// </summary>
  internal sealed class ResultSetFactory {
    private ColumnInfo[] columns = new ColumnInfo[0];
    private readonly List<object[]> rows = new List<object[]>();

    /// <summary>A factory for a session; source is a result the built one stands for (may be null).</summary>
    public ResultSetFactory(ConnectionContext2 session, IResultSet source) {
    }

    /// <summary>The columns, and one row per list of values (in column order).</summary>
    public ResultSetFactory w(ColumnInfo[] metadata, ItemList<MessageList> values) {
      columns = metadata;
      foreach (MessageList value in values) {
        object[] row = new object[columns.Length];
        for (int i = 0; i < row.Length && i < value.Size(); i++) row[i] = value.Get(i);
        rows.Add(row);
      }
      return this;
    }

    public IResultSet T() { return new RowsResultSet(columns, rows); }
  }
}
