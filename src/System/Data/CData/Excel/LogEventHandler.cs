using System;

namespace System.Data.CData.Excel {
  /// <summary>
  /// Handles a message the connection logs.
  /// </summary>
  public delegate void LogEventHandler(object sender, EventArgs e);
}
