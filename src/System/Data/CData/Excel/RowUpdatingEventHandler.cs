using System.Data.Common;

namespace System.Data.CData.Excel {
  /// <summary>
  /// Handles the ExcelDataAdapter.RowUpdating event.
  /// </summary>
  public delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);
}
