using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// Option sets of a provider by schema name: Initialize registers them through i, and
    /// GetConfig reads an option from the set GetSchemaName names for the connection.
    /// </summary>
    internal abstract class ProviderOptionsBase : IProviderOptionsExtension
    {
        private readonly LookupTable<string, DbOptionBuilder> sets = new LookupTable<string, DbOptionBuilder>();
        private IDataConnection connection;

        public abstract void Initialize();

        protected internal void i(string name, DbOptionBuilder options) => sets.Put(name, options);

        protected internal abstract string GetSchemaName();

        internal void SetDataConnection(IDataConnection conn) => connection = conn;

        public IDataConnection GetDataConnection() => connection;

        public object GetConfig(DbOptions dboption)
        {
            string name = GetSchemaName();
            return sets.ContainsKey(name) ? sets.Get(name).Get(dboption) : null;
        }
    }
}
