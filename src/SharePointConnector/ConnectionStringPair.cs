namespace SharePointConnector {
  /// <summary>
  /// One name=value pair of a connection string (o/Name/Key the name, c/Value the value).
  /// </summary>
  internal class ConnectionStringPair {
    private readonly string name;
    private readonly string value;

    public ConnectionStringPair(string name, string value) { this.name = name; this.value = value; }

    public string Name { get { return name; } }
    public string Key { get { return name; } }
    public string o { get { return name; } }
    public string Value { get { return value; } }
    public string c { get { return value; } }
    /// <summary>The pair as written, name=value.</summary>
    public string K { get { return name + "=" + value; } }
  }
}
