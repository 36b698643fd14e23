using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// The separator of local path segments.
  /// </summary>
  internal class PathSeparator {
    public static string GetSeparator() { return Path.DirectorySeparatorChar.ToString(); }
  }
}
