using System.Data.Common;

namespace System.Data.CData.Excel {
  /// <summary>
  /// Handles the ExcelDataAdapter.RowUpdated event.
  /// </summary>
  public delegate void RowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);
}
