namespace SharePointConnector {
  /// <summary>
  /// A translation table whose errors are ConnectorExceptions (the tables of ResourceBase give
  /// ParseExceptions).
  /// </summary>
  internal interface ErrorBase : ResourceBase {
  }
}
