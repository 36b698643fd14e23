using System;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// Provider-wide option values reported to hosting products.
	/// </summary>
	internal sealed class ConnectionConfig
	{
		public static readonly ConnectionConfig Current = new ConnectionConfig();

		/// <summary>
		/// The JSON provider prefers no cache for synchronisation; other options have no value.
		/// </summary>
		public string GetConfigAsString(DbOptions option) {
			if (option == DbOptions.PreferredCacheOptions)
				return "None";
			return "";
		}
	}
}
