using System;
using System.Globalization;
using System.Text;

namespace SharePointConnector {
  /// <summary>
  /// Formats dates with a pattern in the Java SimpleDateFormat notation ('text' is quoted, S is a
  /// fraction digit, everything else as in .NET custom formats).
  /// </summary>
  internal class SimpleDateFormat {
    private readonly string format;

    public SimpleDateFormat(string pattern) { format = ToDotNet(pattern); }

    /// <summary>The date as text.</summary>
    public string Format(DateTime value) { return value.ToString(format, CultureInfo.InvariantCulture); }

    private static string ToDotNet(string pattern) {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < pattern.Length; i++) {
        char c = pattern[i];
        if (c == '\'') {
          int end = pattern.IndexOf('\'', i + 1);
          if (end < 0) end = pattern.Length;
          sb.Append('"').Append(pattern.Substring(i + 1, end - i - 1)).Append('"');
          i = end;
        } else if (c == 'S') sb.Append('f');
        else sb.Append(c);
      }
      return sb.ToString();
    }
  }
}
