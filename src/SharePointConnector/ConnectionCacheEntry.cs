using System.Data.Common;

namespace SharePointConnector {
  /// <summary>
  /// What the pool keeps for one connection string: its parsed settings.
  /// </summary>
  internal class ConnectionCacheEntry {
    public DbConnectionStringBuilder Settings;
  }
}
