using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// Receives the records a script run pushes and keeps them in order.
  /// </summary>
  internal sealed class ResultWriter : IConnectionCommand {
    private readonly List<JsonNodeBuilder> records = new List<JsonNodeBuilder>();

    public void ReceiveRow(JsonNodeBuilder record) { records.Add(record); }
  }
}
