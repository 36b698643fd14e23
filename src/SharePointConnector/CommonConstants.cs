namespace SharePointConnector {
  /// <summary>
  /// Constants shared by the command classes (P: the name of a result without a table).
  /// </summary>
  internal static class CommonConstants {
    public const string P = "Table";
  }
}
