using System.Data.Common;

namespace System.Data.CData.Excel {
  /// <summary>
  /// The arguments of the ExcelDataAdapter.RowUpdating event.
  /// </summary>
  internal class TemplateRowUpdatingEventArgs : RowUpdatingEventArgs {
    public TemplateRowUpdatingEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
      : base(dataRow, command, statementType, tableMapping) {
    }
  }
}
