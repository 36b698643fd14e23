namespace SharePointConnector {
  /// <summary>
  /// The marker value an input holds when it stands for "no value".
  /// </summary>
  internal static class NoValueMarker {
    public static readonly string Value = new string(new char[0]);
  }
}
