using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// Process-wide pool of parsed connection settings, keyed by the raw connection string.
	/// Connections with UseConnectionPooling put their settings here when they open.
	/// </summary>
	internal sealed class ConnectionPoolManager
	{
		private static readonly ConnectionPoolManager instance = new ConnectionPoolManager();
		private readonly Dictionary<string, ConnectionSettingsEntry> entries = new Dictionary<string, ConnectionSettingsEntry>();

		public static ConnectionPoolManager Instance() {
			return instance;
		}

		public ConnectionSettingsEntry Get(string connectionString) {
			lock (entries) {
				ConnectionSettingsEntry entry;
				return connectionString != null && entries.TryGetValue(connectionString, out entry) ? entry : null;
			}
		}

		public void Put(string connectionString, DbConnectionStringBuilder settings) {
			lock (entries) {
				entries[connectionString ?? ""] = new ConnectionSettingsEntry(settings);
			}
		}

		public void ClearPool(string connectionString) {
			lock (entries) {
				entries.Remove(connectionString ?? "");
			}
		}

		public void ClearAll() {
			lock (entries) {
				entries.Clear();
			}
		}
	}
}
