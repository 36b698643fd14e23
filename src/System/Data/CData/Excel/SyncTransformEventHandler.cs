using System;

namespace System.Data.CData.Excel {
  /// <summary>
  /// Handles a schema transform during localizing synchronization.
  /// </summary>
  public delegate void SyncTransformEventHandler(object sender, EventArgs e);
}
