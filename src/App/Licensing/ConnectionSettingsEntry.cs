using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// A pooled connection's parsed settings.
	/// </summary>
	internal sealed class ConnectionSettingsEntry
	{
		public DbConnectionStringBuilder ConnString;

		public ConnectionSettingsEntry(DbConnectionStringBuilder connString) {
			ConnString = connString;
		}
	}
}
