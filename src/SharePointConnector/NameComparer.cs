using System;

namespace SharePointConnector {
  /// <summary>
  /// Compares setting names without regard to case (0 when equal).
  /// </summary>
  internal static class NameComparer {
    public static int Compare(string a, string b) { return string.Compare(a, b, StringComparison.OrdinalIgnoreCase); }
  }
}
