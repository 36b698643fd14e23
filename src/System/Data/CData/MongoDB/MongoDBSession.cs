using System;
using System.Collections.Generic;
using App.Licensing;
using EvdeFen.Sql;

namespace System.Data.CData.MongoDB
{
	/// <summary>
	/// The session of a MongoDB connection: its data access is the engine's connection (pR) built
	/// from the session's settings.
	/// </summary>
	internal sealed class MongoDBSession : ProviderConnection
	{
		internal override IDataAccess CreateDataAccess()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, object> property in connectionProperties)
			{
				settings[property.Key] = property.Value == null ? null : Convert.ToString(property.Value, Globalization.CultureInfo.InvariantCulture);
			}
			return new dgp220t.pR(settings);
		}
	}
}
