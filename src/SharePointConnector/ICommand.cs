namespace SharePointConnector {
  /// <summary>
  /// An operation the engine runs on a context: it reads its inputs there and writes its records.
  /// </summary>
  internal interface ICommand {
    void Execute(ConnectionContext context);
  }
}
