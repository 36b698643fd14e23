using App.Licensing;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The session of a CRM connection: its data access is the one HubSpotDataAccessFactory builds
    /// for the connection's settings (the API version the Schema property names), with the
    /// operations the factory knows, behind the SQL engine's SqlDataAccess (the legacy chain has its
    /// own).
    /// </summary>
    internal sealed class HubSpotSession : ProviderConnection
    {
        internal override IDataAccess CreateDataAccess()
        {
            ConnectionSettings settings = new ConnectionSettings(connectionProperties);
            settings.Logger = GetLogger();
            settings.SetDbOption(DbOptions.RSBKnownOperations, HubSpotDataAccessFactory.OperationTypes);
            IDataAccess access = HubSpotDataAccessFactory.CreateDataAccess(settings, DataAccessOptions.None);
            // The legacy chain ends in its own engine (LegacySqlDataAccess); the v3 API's data access gets one here.
            return access as SqlDataAccess ?? new SqlDataAccess(settings, access);
        }
    }
}
