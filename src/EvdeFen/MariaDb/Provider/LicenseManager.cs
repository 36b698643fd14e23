using System;

namespace EvdeFen.MariaDb.Provider
{
    /// <summary>
    /// Licence look-ups. No licence is installed or can be made here, so every look-up refuses.
    /// </summary>
    internal static class LicenseManager
    {
        /// <summary>
        /// The licence text; there is none.
        /// </summary>
        public static string S()
        {
            return null;
        }

        /// <summary>
        /// The serial number of the installed licence.
        /// </summary>
        public static string o(bool[] trial, bool[] expired, int[] daysLeft)
        {
            throw new InvalidOperationException("No license found for " + ProviderConfig.ProductName + ".");
        }

        public static LicenseInfo H()
        {
            throw new InvalidOperationException("No license found for " + ProviderConfig.ProductName + ".");
        }
    }
}
