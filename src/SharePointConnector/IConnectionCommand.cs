namespace SharePointConnector {
  /// <summary>
  /// Receives the records of an operation run through ConnectionContext.ExecuteTransferProcedure.
  /// </summary>
  internal interface IConnectionCommand {
    void ReceiveRow(JsonNodeBuilder record);
  }
}
