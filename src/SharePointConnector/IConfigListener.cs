namespace SharePointConnector {
  /// <summary>
  /// Receives the notifications of the workbook component and answers its calls by name.
  /// </summary>
  internal interface IConfigListener {
    void Notify(int code, string message);
    void Dispatch(string name, string arguments, string[] result);
  }
}
