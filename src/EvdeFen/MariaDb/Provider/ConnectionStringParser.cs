using System;

namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// Connection-string name rules.
    /// </summary>
    internal static class ConnectionStringParser
    {
        /// <summary>
        /// Whether two setting names are the same name: case and surrounding blanks do not count.
        /// </summary>
        public static bool Qs(string expected, string name)
        {
            return name != null && string.Equals(expected.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
