namespace SharePointConnector {
  /// <summary>
  /// The base of the cell cursors (RangeCursor and its row-major, column-major and header
  /// forms). Callers hold the cursors as RangeCursor; nothing is asked of this type itself.
  /// </summary>
  internal abstract class CursorBase {
  }
}
