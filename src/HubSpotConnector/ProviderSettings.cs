/*
 * Holds fixed product identity strings and the lists of credential field names, and answers key
 * lookups for connection-level properties. GetConnectionProperty compares the key
 * case-insensitively against a fixed chain and returns null for any key it does not recognise.
 * FindProvider only delegates to ProviderRegistry. The supported-feature string and the filter
 * operator array are built on first request and then cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace HubSpotConnector
{
	internal sealed class ProviderSettings
	{
		public static string BuildNumber = "8363";

		public static string DataSourceName = "HubSpot";

		public static string ProductCode = "DHRHA";

		public static string ProviderInvariantName = "System.Data.CData.HubSpot";

		public static string EditionName = "ADO.NET Provider .NET 4.0";

		/// <summary>
		/// The "Version" key in GetConnectionProperty returns its own literal rather than this
		/// field, so changing one does not change the other.
		/// </summary>
		public static string VersionString = "22.0.8363.0";

		/// <summary>
		/// Interpolated once during type initialization; assigning DataSourceName later does not
		/// update this string.
		/// </summary>
		public static string ProductName = $"CData ADO.NET Provider for {DataSourceName} 2022";

		private static string[] passwordFields = new string[5] { "FirewallPassword", "OdaPassword", "Password", "ProxyPassword", "PWD" };

		private static string[] secretFields = new string[7] { "OAuthAccessToken", "OAuthClientSecret", "OAuthEncryptKey", "OAuthRefreshToken", "OAuthVerifier", "OEMKey", "PLI" };

		/// <summary>
		/// OAuthAccessToken and OAuthRefreshToken also appear in secretFields, so a name can belong
		/// to more than one category.
		/// </summary>
		private static string[] oauthTokenFields = new string[4] { "OAuthAccessToken", "OAuthExpiresIn", "OAuthRefreshToken", "OAuthTokenTimestamp" };

		private static string[] noFields = new string[0];

		/// <summary>
		/// Null until the first GetFilterOperators call fills it.
		/// </summary>
		private static string[] filterOperators = null;

		private static object syncRoot = new object();

		private static string supportedFeatures = null;

		public static bool IsInitialized = true;

		/// <summary>
		/// The lock makes the first caller build the string and every later caller get that same
		/// cached instance; the list ends with a trailing comma.
		/// </summary>
		public static string GetSupportedFeatures()
		{
			lock (syncRoot)
			{
				if (supportedFeatures == null)
				{
					supportedFeatures = "oauth,assignedid,select,insert,update,delete,replicate,limit,";
				}
				return supportedFeatures;
			}
		}

		/// <summary>
		/// Unlike GetSupportedFeatures this takes no lock, so concurrent first calls may each build
		/// an array, with the last assignment kept; the contents are identical either way. Callers
		/// receive the cached array itself.
		/// </summary>
		public static string[] GetFilterOperators()
		{
			if (filterOperators == null)
			{
				List<string> list = new List<string>();
				list.Add("=");
				list.Add("!=");
				list.Add(">");
				list.Add("<");
				list.Add("<=");
				list.Add(">=");
				list.Add("AND");
				list.Add("OR");
				filterOperators = list.ToArray();
			}
			return filterOperators;
		}

		public static ProviderHandle FindProvider(string name)
		{
			return ProviderRegistry.Find(name);
		}

		/// <summary>
		/// Returns the shared static array itself, not a copy, as do the three getters below.
		/// </summary>
		public static string[] GetSecretFields()
		{
			return secretFields;
		}

		public static string[] GetPasswordFields()
		{
			return passwordFields;
		}

		public static string[] GetOAuthTokenFields()
		{
			return oauthTokenFields;
		}

		public static string[] GetNoFields()
		{
			return noFields;
		}

		public static void EnableFips()
		{
			new ConnectionConfigurator().C("UseFIPSCompliantAPI=true");
		}

		/// <summary>
		/// Checks the key against each name in turn and returns at the first match, so order only
		/// matters if two names compared equal. Most answers are fixed literals; a few are computed
		/// on each call.
		/// </summary>
		public static string GetConnectionProperty(string key)
		{
			if (StringUtil.EqualsIgnoreCase("Product", key))
			{
				return ProductName;
			}
			if (StringUtil.EqualsIgnoreCase("Edition", key))
			{
				return EditionName;
			}
			if (StringUtil.EqualsIgnoreCase("Version", key))
			{
				return "22.0.8363.0";
			}
			if (StringUtil.EqualsIgnoreCase("Datasource", key))
			{
				return DataSourceName;
			}
			if (StringUtil.EqualsIgnoreCase("NodeId", key))
			{
				return NodeIdentity.L();
			}
			if (StringUtil.EqualsIgnoreCase("HelpURL", key))
			{
				return "https://docs.vendor.example/help/DHH/ado/default.htm";
			}
			if (StringUtil.EqualsIgnoreCase("SKU", key))
			{
				return "DHH";
			}
			if (StringUtil.EqualsIgnoreCase("Lang", key))
			{
				return "en";
			}
			if (StringUtil.EqualsIgnoreCase("License", key))
			{
				return LicenseService.U();
			}
			if (StringUtil.EqualsIgnoreCase("Location", key))
			{
				// Location of the assembly containing this code, read each time it is requested.
				return Assembly.GetExecutingAssembly().Location;
			}
			if (StringUtil.EqualsIgnoreCase("Environment", key))
			{
				return Environment.Version.ToString();
			}
			if (StringUtil.EqualsIgnoreCase("DataSyncVersion", key))
			{
				return "Standard";
			}
			if (StringUtil.EqualsIgnoreCase("DataSyncCategory", key))
			{
				return "Source";
			}
			if (StringUtil.EqualsIgnoreCase("AppCfg", key))
			{
				return "OAUTH_WEB";
			}
			if (StringUtil.EqualsIgnoreCase("DefaultLocation", key))
			{
				return GetDefaultLocation();
			}
			if (StringUtil.EqualsIgnoreCase("RealDB", key))
			{
				return "false";
			}
			if (StringUtil.EqualsIgnoreCase("MarketingCategory", key))
			{
				return "marketing";
			}
			if (StringUtil.EqualsIgnoreCase("WhiteLabel", key))
			{
				return "false";
			}
			// Any exception from this call is swallowed and reported as null, the same result as
			// an unknown key.
			if (StringUtil.EqualsIgnoreCase("SNO", key))
			{
				try
				{
					return LicenseService.e(null, null, null);
				}
				catch (Exception)
				{
					return null;
				}
			}
			return null;
		}

		public static ProviderInfo GetLicenseInfo()
		{
			return LicenseService.C();
		}

		/// <summary>
		/// Returned as-is, with the %APPDATA% variable left unexpanded.
		/// </summary>
		private static string GetDefaultLocation()
		{
			return "%APPDATA%\\CData\\HubSpot Data Provider\\Schema";
		}
	}
}
