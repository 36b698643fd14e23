using System;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// The process-wide table of pooled connection strings and their cached settings.
  /// </summary>
  internal class ConnectionPoolManager {
    private static readonly ConnectionPoolManager instance = new ConnectionPoolManager();
    private readonly Dictionary<string, ConnectionCacheEntry> entries = new Dictionary<string, ConnectionCacheEntry>(StringComparer.Ordinal);

    public static ConnectionPoolManager GetInstance() { return instance; }

    /// <summary>The entry kept for a connection string, or null.</summary>
    public ConnectionCacheEntry GetCacheEntry(string connectionString) {
      lock (entries) {
        ConnectionCacheEntry entry;
        return connectionString != null && entries.TryGetValue(connectionString, out entry) ? entry : null;
      }
    }
    public void SetCacheEntry(string connectionString, ConnectionCacheEntry entry) { lock (entries) entries[connectionString] = entry; }
    public void ClearPool(string connectionString) { lock (entries) { if (connectionString != null) entries.Remove(connectionString); } }
    public void ClearAll() { lock (entries) entries.Clear(); }
  }
}
