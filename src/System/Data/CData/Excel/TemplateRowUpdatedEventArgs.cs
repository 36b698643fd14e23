using System.Data.Common;

namespace System.Data.CData.Excel {
  /// <summary>
  /// The arguments of the ExcelDataAdapter.RowUpdated event.
  /// </summary>
  internal class TemplateRowUpdatedEventArgs : RowUpdatedEventArgs {
    public TemplateRowUpdatedEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
      : base(dataRow, command, statementType, tableMapping) {
    }
  }
}
