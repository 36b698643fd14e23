namespace SharePointConnector {
  /// <summary>
  /// Receives the errors of a SessionContext.
  /// </summary>
  internal interface SessionHandle {
    void OnError(int code, string message);
  }
}
