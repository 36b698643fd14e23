using System;
using System.Collections.Generic;

namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// Process-wide provider configuration, set from "Name=Value" lines.
    /// </summary>
    internal sealed class ConfigurationSetter
    {
        internal static readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Apply(string setting)
        {
            // The split is at the first '=', so " Pool = a=b " gives name "Pool" and value "a=b".
            // A line without '=' stores an empty value.
            int equals = setting.IndexOf('=');
            string name = equals < 0 ? setting : setting.Substring(0, equals);
            string value = equals < 0 ? "" : setting.Substring(equals + 1);
            lock (Values)
            {
                // Names ignore case, and a later line replaces the earlier value.
                Values[name.Trim()] = value.Trim();
            }
        }
    }
}
