namespace SharePointConnector {
  /// <summary>
  /// The marker value an input holds when it stands for "no value".
  /// </summary>
  internal static class tqC {
    public static readonly string j = new string(new char[0]);
  }
}
