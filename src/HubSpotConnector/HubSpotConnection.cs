using System.Collections;
using System.Linq;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// A connection a handler opens on the settings it runs with, to read another table (the
    /// SELECT of an INSERT ... SELECT): CreateConnection gives a new one on the same settings,
    /// ExecuteQuery reads all rows of a table through the settings' data access.
    /// </summary>
    internal class HubSpotConnection
    {
        private readonly ConnectionSettings settings;

        public HubSpotConnection(ConnectionSettings settings)
        {
            this.settings = settings;
        }

        public HubSpotConnection CreateConnection() => new HubSpotConnection(settings);

        public IResultSet2 ExecuteQuery(SqlTable table)
        {
            return new ParameterSets(settings.Access.Run(SqlParser.Parse("SELECT * FROM [" + table.GetName() + "]"), null).Select(row =>
            {
                QueryParameterCollection values = new QueryParameterCollection();
                foreach (DictionaryEntry entry in row.GetNames()) values.Add(new QueryParameter((string)entry.Key, row.GetValue((string)entry.Key)));
                return values;
            }));
        }
    }
}
