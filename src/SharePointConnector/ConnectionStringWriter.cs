using System.Text;

namespace SharePointConnector {
  /// <summary>
  /// Builds a connection string: name=value pairs joined by ';', values quoted when they hold
  /// ';', quotes or outer blanks.
  /// </summary>
  internal class ConnectionStringWriter {
    private readonly StringBuilder sb = new StringBuilder();

    public void Append(string name, string value) {
      if (sb.Length > 0) sb.Append(';');
      sb.Append(name).Append('=');
      if (value == null) return;
      if (value.IndexOfAny(new[] { ';', '"', '\'' }) >= 0 || value.Trim().Length != value.Length) {
        sb.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
      } else {
        sb.Append(value);
      }
    }
    public string Build() { return sb.ToString(); }
  }
}
