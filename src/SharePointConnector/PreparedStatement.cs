using System.Collections.Generic;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The prepared form of a statement: the parameters its markers take, in the order they appear
  /// in its text ("?" markers are named by position from 1).
  /// </summary>
  internal sealed class PreparedStatement {
    private readonly ItemList<PreparedParameterInfo> parameters = new ItemList<PreparedParameterInfo>();

    public PreparedStatement(SqlParser parsed) {
      List<QueryParameter> found = new List<QueryParameter>();
      if (parsed != null && parsed.GetStatement() != null) SqlUtilities.CollectParameters(parsed.GetStatement(), found);
      foreach (QueryParameter marker in found) {
        parameters.Add(new PreparedParameterInfo(marker.GetName(), 1, marker.GetDataType(), marker.GetSize(), 0, 0, true));
      }
    }

    public ItemList<PreparedParameterInfo> GetParameters() { return parameters; }
  }
}
