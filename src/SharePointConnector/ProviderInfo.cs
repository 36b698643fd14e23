/*
 * Static product facts for the provider: public identity strings, and connection property names
 * grouped as password, sensitive and OAuth. A keyword list and the comparison operators are built
 * on first request. GetProperty answers named queries from these fields or from license and
 * environment helpers. Every member is static, so nothing needs set-up calls.
 */
using System;
using System.Collections.Generic;
using System.Data.CData.Excel;
namespace SharePointConnector
{
    sealed class ProviderInfo
    {
        /// <summary>
        /// These are public mutable fields rather than constants, so assigning one changes what
        /// every later reader sees, including the GetProperty branches that read the field.
        /// </summary>
        public static string BuildNumber = "8839";
        public static string DataSourceName = "Microsoft Excel";
        public static string ProductCode = "RXRJA";
        public static string NamespaceName = "System.Data.CData.Excel";
        public static string EditionName = "ADO.NET Provider .NET Standard 2.0";
        public static string VersionNumber = "23.0.8839.0";
        public static string ProductName = "CData ADO.NET Provider for Microsoft Excel 2023 (.NET Standard)";
        public static string[] ReservedPrefixes = new string[] { "_ado", "_synch", "_datahubh" };
        /// <summary>
        /// Holds ten names; GetAllSensitiveProperties appends them after the sensitive names.
        /// </summary>
        private static string[] passwordProperties = new string[] { "FirewallPassword", "OAuthJWTCertPassword", "OdaPassword", "Password", "ProxyPassword", "PWD", "SSHClientCertPassword", "SSHPassword", "SSLClientCertPassword", "SSOPassword" };
        private static string[] sensitiveProperties = new string[] { "AccessKey", "AuthKey", "AuthToken", "AWSAccessKey", "AWSSecretKey", "AWSSessionToken", "AzureAccessKey", "AzureSharedAccessSignature", "MFAToken", "OAuthAccessToken", "OAuthAccessTokenSecret", "OAuthClientSecret", "OAuthEncryptKey", "OAuthJWTCert", "OAuthRefreshToken", "OAuthVerifier", "OEMKey", "PLI", "SecretKey", "SSHClientCert", "SSLCert", "SSLClientCert", "SSLServerCert" };
        private static string[] oauthProperties = new string[]
            {
                "OAuthAccessToken",
                "OAuthAccessTokenSecret",
                "OAuthExpiresIn",
                "OAuthRefreshToken",
                "OAuthTokenTimestamp"
            };

        private static string[] emptyProperties = new string[0];
        private static string[] comparisonOperators;

        /// <summary>
        /// Guards the lazy set-up of keywords, so concurrent first callers all get the same string.
        /// </summary>
        private static object keywordsLock = new object();
        private static string keywords;

        public static string GetKeywords()
        {
            lock (keywordsLock)
            {
                if (keywords == null)
                {
                    // Comma-separated and ending with a trailing comma, which any code that splits
                    // this list on commas has to allow for.
                    keywords = "oauth,assignedid,limit,select,insert,update,delete,bulkinsert,bulkupdate,bulkdelete,create,drop,offset,";
                }
                return keywords;
            }
        }

        /// <summary>
        /// Built on the first call and cached in a static field; it holds four operators: "&gt;",
        /// "&lt;", "&gt;=" and "&lt;=".
        /// </summary>
        public static string[] GetComparisonOperators()
        {
            if (comparisonOperators == null)
            {
                comparisonOperators = new List<string> { ">", "<", ">=", "<=" }.ToArray();
            }
            return comparisonOperators;
        }

        /// <summary>
        /// Delegates to ProductLookup.Find, so a name missing from its list gives null.
        /// </summary>
        public static ProductInfo FindProduct(string name)
        {
            return ProductLookup.Find(name);
        }

        /// <summary>
        /// Returns the shared array itself, not a copy, so a caller that writes into it changes it
        /// for every later caller; the same holds for the password, OAuth and empty getters.
        /// </summary>
        public static string[] GetSensitiveProperties()
        {
            return sensitiveProperties;
        }
        public static string[] GetPasswordProperties()
        {
            return passwordProperties;
        }

        /// <summary>
        /// Builds a new array on each call: the 23 sensitive names at indexes 0 to 22, then the 10
        /// password names at 23 to 32.
        /// </summary>
        public static string[] GetAllSensitiveProperties()
        {
            var combined = new string[sensitiveProperties.Length + passwordProperties.Length];
            Array.Copy(sensitiveProperties, 0, combined, 0, sensitiveProperties.Length);
            Array.Copy(passwordProperties, 0, combined, sensitiveProperties.Length, passwordProperties.Length);
            return combined;
        }

        public static string[] GetOAuthProperties()
        {
            return oauthProperties;
        }

        public static string[] GetEmptyProperties()
        {
            return emptyProperties;
        }

        /// <summary>
        /// Creates a new FipsConfigurator on each call and passes it the setting string
        /// "UseFIPSCompliantAPI=true".
        /// </summary>
        public static void EnableFipsCompliance()
        {
            new FipsConfigurator().n("UseFIPSCompliantAPI=true");
        }


        public static bool IsEnabled = true;

        /// <summary>
        /// Checks the name against each key in turn with AttributeMatcher.EqualsIgnoreCase and
        /// returns the first match; any other name gives null.
        /// </summary>
        public static string GetProperty(string name)
        {
            if (AttributeMatcher.EqualsIgnoreCase("Product", name))
            {
                return ProductName;
            }
            else if (AttributeMatcher.EqualsIgnoreCase("Edition", name))
            {
                return EditionName;
            }
            else if (AttributeMatcher.EqualsIgnoreCase("Version", name))
            {
                // A literal rather than VersionNumber, so changing that field does not change this
                // answer.
                return "23.0.8839.0";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("Datasource", name))
            {
                return DataSourceName;
            }
            else if (AttributeMatcher.EqualsIgnoreCase("NodeId", name))
            {
                return NodeIdProvider.f();
            }
            else if (AttributeMatcher.EqualsIgnoreCase("HelpURL", name))
            {
                return "https://docs.example/help/RXJ/ado/default.htm";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("SKU", name))
            {
                return "RXJ";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("Lang", name))
            {
                return "en";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("License", name))
            {
                return LicenseProvider.f();
            }
            else if (AttributeMatcher.EqualsIgnoreCase("Location", name))
            {
                // The file path of the assembly that contains this code.
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            else if (AttributeMatcher.EqualsIgnoreCase("Environment", name))
            {
                // The version of the common language runtime, taken from Environment.Version.
                return Environment.Version.ToString();
            }
            else if (AttributeMatcher.EqualsIgnoreCase("DataSyncVersion", name))
            {
                return "Starter";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("DataSyncCategory", name))
            {
                return "Source";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("AppCfg", name))
            {
                return "";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("DefaultLocation", name))
            {
                return GetDefaultLocation();
            }
            else if (AttributeMatcher.EqualsIgnoreCase("RealDB", name))
            {
                return "false";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("MarketingCategory", name))
            {
                return "file";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("WhiteLabel", name))
            {
                return "false";
            }
            else if (AttributeMatcher.EqualsIgnoreCase("SNO", name))
            {
                // Any exception from the license lookup is swallowed and reported as null, the
                // same result as an unknown name.
                try
                {
                    return LicenseProvider.D(null, null, null);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public static LicenseDetails GetLicenseDetails()
        {
            return LicenseProvider.D();
        }

        /// <summary>
        /// Returns the path with %APPDATA% unexpanded; nothing here resolves the variable.
        /// </summary>
        private static string GetDefaultLocation()
        {
            return "%APPDATA%\\CData\\Excel Data Provider\\Schema";
        }
    }
}
