namespace SharePointConnector {
  /// <summary>
  /// Makes the commands of one sheet layout (range, file or text): read, header and append.
  /// CommandSelector picks the factory for the layout a request names.
  /// </summary>
  internal interface CommandFactory {
    ICommand CreateReadCommand();
    ICommand CreateHeaderCommand();
    ICommand CreateAppendCommand();
  }
}
