using System;
using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// The component that holds the process-wide FIPS settings (UseFIPSCompliantAPI). Its config
    /// call takes "name=value" to set a setting and "name" to read one.
    /// </summary>
    internal class FipsConfigurator
    {
        private static readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>"name=value" sets the setting and gives ""; "name" gives its value ("" when unset).</summary>
        public string n(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq >= 0)
            {
                C(setting);
                return "";
            }
            lock (settings)
            {
                string value;
                return settings.TryGetValue(setting.Trim(), out value) ? value : "";
            }
        }

        /// <summary>Sets a setting given as "name=value".</summary>
        public void C(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq < 0) return;
            lock (settings)
            {
                settings[setting.Substring(0, eq).Trim()] = setting.Substring(eq + 1).Trim();
            }
        }
    }
}
