using System;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// The session of a JSON connection: its data is the JSON document its URI names, queried
	/// through the SQL engine's SqlDataAccess.
	/// </summary>
	internal sealed class SessionConnection : ProviderConnection
	{
		private readonly string providerType;

		public SessionConnection(string providerType) {
			this.providerType = providerType;
		}

		internal override IDataAccess CreateDataAccess() {
			return new SqlDataAccess(this, new JsonDataAccess(this));
		}
	}
}
