namespace SharePointConnector {
  /// <summary>
  /// A configuration command for the connection: "Name=Value" sets, "Name" asks.
  /// </summary>
  internal class ConfigRequest {
    private readonly string text;

    public ConfigRequest(string text) { this.text = text ?? ""; }

    public string GetName() { int eq = text.IndexOf('='); return (eq < 0 ? text : text.Substring(0, eq)).Trim(); }
    public string GetValue() { int eq = text.IndexOf('='); return eq < 0 ? null : text.Substring(eq + 1).Trim(); }
    public bool IsQuery() { return text.IndexOf('=') < 0; }
  }
}
