namespace SharePointConnector {
  /// <summary>
  /// Where the formula engine reports errors (code and message) and calls custom functions.
  /// </summary>
  internal interface ISheetLocator {
    void W(int code, string message);
    object CallFunction(object[] args);
  }
}
