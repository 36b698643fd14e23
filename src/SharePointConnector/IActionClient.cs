namespace SharePointConnector {
  /// <summary>
  /// What ActionHelper asks of a SharePoint client (SoapRequest and its subclasses implement it):
  /// take the connection settings of a context, and tell the last exchange for the log.
  /// </summary>
  internal interface IActionClient {
    /// <summary>Applies the connection settings of the context (its "connection" object or its own input).</summary>
    void ApplySettings(ConnectionContext context);
    /// <summary>The last request sent (for the log), or null.</summary>
    string GetLastRequest();
    /// <summary>The last response received (for the log), or null.</summary>
    string GetLastResponse();
  }
}
