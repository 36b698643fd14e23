namespace SharePointConnector {
  /// <summary>
  /// A batch operation manager told whether the batch it runs next is the first.
  /// </summary>
  internal interface IBatchExecutionControl {
    void SetFirstBatch(bool first);
  }
}
