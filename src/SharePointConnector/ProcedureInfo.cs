using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The procedures a metadata lookup found (ConnectionContext2.T).
  /// </summary>
  internal sealed class ProcedureInfo {
    private readonly ItemList<SpInfo> procedures = new ItemList<SpInfo>();

    public void Add(SpInfo procedure) { procedures.Add(procedure); }
    /// <summary>The number of procedures found.</summary>
    public int r() { return procedures.GetCount(); }
  }
}
