namespace SharePointConnector {
  /// <summary>
  /// A connection property the connection stores: l is its name.
  /// </summary>
  internal class PropertyDefinition {
    public readonly string l;
    public PropertyDefinition(string name) { l = name; }
  }
}
