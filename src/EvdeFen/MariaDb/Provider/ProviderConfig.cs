/*
 * Holds fixed provider metadata and the names of connection settings in static fields, and exposes
 * them through static getters. GetDefaultValue passes a setting name to ConnectionStringParser.Qs
 * against a series of keys and returns the value for the first key that matches, either a literal
 * or one fetched from another class. GetSupportedFeatures and GetOperators build their strings on
 * first use and cache them in static fields. GetProvider hands the name to ProviderRegistry, which
 * resolves it to a descriptor.
 */
namespace EvdeFen.MariaDb.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    
    /// <summary>
    /// All members are static, so every caller shares the same field values and cached results.
    /// </summary>
    internal sealed class ProviderConfig
    {
        public static string BuildNumber = "8257";
        public static string DataSourceName = "MariaDB";
        public static string ProductCode = "SRRHA";
        public static string ProviderInvariantName = "System.Data.CData.MariaDB";
        public static string EditionName = "ADO.NET Provider .NET 4.0";
        /// <summary>
        /// The third component equals BuildNumber; GetDefaultValue("Version") returns its own copy
        /// of this literal, so the two must be changed together.
        /// </summary>
        public static string ProviderVersion = "22.0.8257.0";
        public static string ProductName = "CData ADO.NET Provider for MariaDB 2022";
        /// <summary>
        /// Setting names returned by GetPasswordSettings, held separately from the key names below.
        /// </summary>
        private static string[] passwordSettings = new string[] {
                "FirewallPassword",
                "OdaPassword",
                "Password",
                "PWD",
                "SSHClientCertPassword",
                "SSHPassword",
                "SSLClientCertPassword"};
        private static string[] keySettings = new string[] {
                "OAuthEncryptKey",
                "OEMKey",
                "PLI",
                "SSLClientCert"};
        /// <summary>
        /// Empty arrays rather than null, so the getters hand back a zero-length array that callers
        /// can iterate.
        /// </summary>
        private static string[] ignoredSettings = new string[0];
        private static string[] hiddenSettings = new string[0];
        /// <summary>
        /// Null means not yet built; GetOperators fills it on its first call.
        /// </summary>
        private static string[] operators = null;
        private static object syncRoot = new object();
        /// <summary>
        /// Null until the first GetSupportedFeatures call, which sets it under syncRoot.
        /// </summary>
        private static string supportedFeatures = null;
        public static bool fipsEnabled = true;
        
        public static string GetSupportedFeatures() {
            bool lockTaken = false;
            try {
                // Enter sets lockTaken only once the lock is actually held, so the finally block
                // releases it only in that case, even if Enter throws.
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                if ((supportedFeatures == null)) {
                    // Comma-separated feature list; note that it ends with a trailing comma.
                    supportedFeatures = "assignedid,joins,aggs,count,distinct,countdistinct,orderby,offset,limit,like,groupby,having,groupbycollate,groupbynorelation,subqueries,union,unionall,select,insert,update,delete,bulkinsert,bulkupdate,bulkdelete,create,alter,drop,multiplecats,";
                }
                return supportedFeatures;
            }
            finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }
        
        public static string[] GetOperators() {
            // On the first call this builds the 17 operators in this order; later calls return the
            // same cached array instance.
            if ((operators == null)) {
                List<string> list = new List<string>();
                list.Add("=");
                list.Add(">");
                list.Add("<");
                list.Add(">=");
                list.Add("<=");
                list.Add("<>");
                list.Add("!=");
                list.Add("LIKE");
                list.Add("NOT LIKE");
                list.Add("IN");
                list.Add("NOT IN");
                list.Add("IS NULL");
                list.Add("IS NOT NULL");
                list.Add("ANY");
                list.Add("ALL");
                list.Add("EXISTS");
                list.Add("NOT EXISTS");
                operators = list.ToArray();
            }
            return operators;
        }
        
        public static ProviderDescriptor GetProvider(string name) {
            // Returns null when the name is unknown to ProviderRegistry.
            return ProviderRegistry.FindProvider(name);
        }
        
        /// <summary>
        /// This and the getters below return the field's array itself, not a copy, so a caller that
        /// changes an element changes it for all later callers.
        /// </summary>
        public static string[] GetKeySettings() {
            return keySettings;
        }
        
        public static string[] GetPasswordSettings() {
            return passwordSettings;
        }
        
        public static string[] GetIgnoredSettings() {
            return ignoredSettings;
        }
        
        public static string[] GetHiddenSettings() {
            return hiddenSettings;
        }
        
        public static void EnableFipsMode() {
            // The whole setting is passed as a single key=value string.
            new ConfigurationSetter().Apply("UseFIPSCompliantAPI=true");
        }
        
        public static string GetDefaultValue(string name) {
            // Checks run top to bottom and the first match returns; a name matching none of them
            // falls through to null at the end.
            if (ConnectionStringParser.Qs("Product", name)) {
                return ProductName;
            }
            if (ConnectionStringParser.Qs("Edition", name)) {
                return EditionName;
            }
            if (ConnectionStringParser.Qs("Version", name)) {
                return "22.0.8257.0";
            }
            if (ConnectionStringParser.Qs("Datasource", name)) {
                return DataSourceName;
            }
            if (ConnectionStringParser.Qs("NodeId", name)) {
                // Fetched anew on each call rather than cached.
                return MachineIdProvider.S();
            }
            if (ConnectionStringParser.Qs("HelpURL", name)) {
                return "https://docs.vendor.example/help/SRH/ado/default.htm";
            }
            if (ConnectionStringParser.Qs("SKU", name)) {
                return "SRH";
            }
            if (ConnectionStringParser.Qs("Lang", name)) {
                return "en";
            }
            if (ConnectionStringParser.Qs("License", name)) {
                return LicenseManager.S();
            }
            if (ConnectionStringParser.Qs("Location", name)) {
                return Assembly.GetExecutingAssembly().Location;
            }
            if (ConnectionStringParser.Qs("Environment", name)) {
                // Environment.Version is the common language runtime version, for example
                // 4.0.30319.42000.
                return Environment.Version.ToString();
            }
            if (ConnectionStringParser.Qs("DataSyncVersion", name)) {
                return "Starter";
            }
            if (ConnectionStringParser.Qs("DataSyncCategory", name)) {
                return "Source,Destination";
            }
            if (ConnectionStringParser.Qs("AppCfg", name)) {
                return "CHECK_COLUMN_SUPPORTED";
            }
            if (ConnectionStringParser.Qs("DefaultLocation", name)) {
                return GetDefaultLocation();
            }
            if (ConnectionStringParser.Qs("RealDB", name)) {
                return "true";
            }
            if (ConnectionStringParser.Qs("MarketingCategory", name)) {
                return "database,relational";
            }
            if (ConnectionStringParser.Qs("WhiteLabel", name)) {
                return "false";
            }
            if (ConnectionStringParser.Qs("SNO", name)) {
                // Any exception from this call is caught and turned into null, the same result as
                // an unmatched name.
                try {
                    return LicenseManager.o(((bool[])(null)), ((bool[])(null)), ((int[])(null)));
                }
                catch (System.Exception) {
                    return null;
                }
            }
            return null;
        }
        
        public static LicenseInfo GetLicense() {
            return LicenseManager.H();
        }
        
        /// <summary>
        /// The path is returned with the %APPDATA% token left unexpanded.
        /// </summary>
        private static string GetDefaultLocation() {
            return "%APPDATA%\\CData\\MariaDB Data Provider\\Schema";
        }
    }
}
