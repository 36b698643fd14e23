using System.Globalization;

namespace SharePointConnector {
  /// <summary>
  /// Formats messages ({0}-style placeholders).
  /// </summary>
  internal static class MessageFormatter {
    public static string J(string format, object[] args) { return Format(format, args); }
    /// <summary>The error a module raises, with its formatted message.</summary>
    public static ProviderException D(string module, string format, object[] args) { return new ProviderException(module, Format(format, args)); }
    public static string Format(string format, params object[] args) {
      return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
    }
  }
}
