using System.Collections;
using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// The engine options of a provider: Config sets one, Get reads it back.
    /// </summary>
    internal class DbOptionBuilder
    {
        private readonly Hashtable options = new Hashtable();

        public void Config(DbOptions option, object value) => options[option] = value;

        internal object Get(DbOptions option) => options[option];
    }
}
