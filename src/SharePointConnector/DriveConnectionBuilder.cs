using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	///<summary>
	/// Sets connection properties for Google Drive OAuth on the <see cref="JsonNodeBuilder"/>.
	///</summary>
	internal class DriveConnectionBuilder
	{
		private static readonly string defaultClientId = "CKFyEjzp4Ic/0TrIXX4+UjElQGX+0JoKoOLGz76sCi//901XUgp3NhxBw52uoBmXSuWj0WWQoOVpQehPVL0MQfm1UVvxvA/R52GdNySE4u4=";
		private static readonly string defaultClientSecret = "kcdfpaOE3TqcV0Cm0TvZU5ox7taLolof1I67PV/gZ+Q=";

		///<summary>
		/// Method to set the connection properties supplied in the query <see cref="ConnectionContext"/> which pertain to the <see cref="JsonNodeBuilder"/> in the GoogleAuth request.
		///</summary>
		/// <param name="context">Parameter that represents the set of references for the tables described in the query.</param>
		/// <param name="settings"> Parameter that provides the authentication metadata required for querying the data.</param>
		public static void ApplyDriveSettings(ConnectionContext context, JsonNodeBuilder settings)
		{
			ApplySettings((EvdeFen.Sql.IDataConnection)context.GetObject("connection"), settings);
		}

		///<summary>
		/// Method to set the connection properties supplied in the connection which pertain to the <see cref="JsonNodeBuilder"/> in the GoogleAuth request.
		///</summary>
		/// <param name="connection">Parameter that represents the connection object from which the connection properties are maintained.</param>
		/// <param name="settings"> Parameter that provides the authentication metadata required for querying the data.</param>
		public static void ApplySettings(EvdeFen.Sql.IDataConnection connection, JsonNodeBuilder settings)
		{
			DataTypeConverter.J(settings, connection);
			if (AttributeMatcher.ToBoolean(settings.jlu("IsEvdeFenApp"), false))
			{
				settings.cB("UseEvdeFenCallback", "true");
				OAuthHelper.U(connection, settings, "Ojq3DvAu3hS4Z/EvW2O7fG0rt1VpgppV9cRDVFPnW4acFXqdJwEX/lV1fmF3t56FWyTp4IFWrJWwKjnIVI7RLln8VSiqpI/T24MtLpFS7d6=", "HJjbO2iTB9vMQ4BaZNsjZ5ezYI56braN9TMBbC0MBt8=", null);
			}
			else
			{
				OAuthHelper.U(connection, settings, defaultClientId, defaultClientSecret, null);
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("SupportsAllDrives")))
			{
				settings.cB("SupportsAllDrives", connection.GetConnectionProperty("SupportsAllDrives").ToLower());
			}
			else
			{
				settings.cB("SupportsAllDrives", "false");
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("oauthaccesstoken")))
			{
				settings.cB("oauthaccesstoken", connection.GetConnectionProperty("oauthaccesstoken"));
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("OfflineTestsTcl")))
			{
				settings.cB("OfflineTestsTcl", connection.GetConnectionProperty("OfflineTestsTcl"));
			}
			else
			{
				settings.cB("OfflineTestsTcl", "false");
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("RandomTclServerPort")))
			{
				settings.cB("RandomTclServerPort", connection.GetConnectionProperty("RandomTclServerPort"));
			}
			else
			{
				settings.cB("RandomTclServerPort", "2000");
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("MaximumRequestRetries")))
			{
				settings.cB("MaximumRequestRetries", connection.GetConnectionProperty("MaximumRequestRetries"));
			}
			else
			{
				settings.cB("MaximumRequestRetries", "5");
			}
			if (!AttributeMatcher.IsNullOrEmpty(connection.GetConnectionProperty("RetryWaitTime")))
			{
				settings.cB("RetryWaitTime", connection.GetConnectionProperty("RetryWaitTime"));
			}
			else
			{
				settings.cB("RetryWaitTime", "2");
			}
			settings.cB("skipChildren", connection.GetConnectionProperty("skipChildren"));
		}
	}
}
