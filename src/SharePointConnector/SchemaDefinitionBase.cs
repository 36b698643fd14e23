namespace SharePointConnector {
  /// <summary>
  /// Schema files by name, as the connection reads them.
  /// </summary>
  internal interface SchemaDefinitionBase {
    ItemList<string> ListSchemaNames();
    string GetSchemaByName(string name);
  }
}
