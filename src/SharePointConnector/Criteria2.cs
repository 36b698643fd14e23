namespace SharePointConnector {
  /// <summary>
  /// A criterion of the *IF functions, tested against one cell value.
  /// </summary>
  internal interface Criteria2 {
    bool Matches(object cell);
  }
}
