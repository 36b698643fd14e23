using System;
using System.Data;
using System.Data.Common;
using System.Security;
using System.Security.Permissions;
using System.Transactions;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Reflection;
using App.Licensing;

using System.Runtime.Versioning;

namespace System.Data.CData.JSON
{
    /// <summary>
    /// ADO.NET provider factory
    /// </summary>
    /// <remarks>
    /// Provides the ability to create instances of the implementation of the ADO.NET Data Provider class.
    /// </remarks>
    public class JSONProviderFactory : App.Licensing.ProviderFactoryBase, IServiceProvider
    
    {
        /// <summary>
        /// Instance is created before the EF type is resolved, so Instance exists even if type
        /// resolution fails.
        /// </summary>
        static JSONProviderFactory()
        {
			Instance = new JSONProviderFactory();
			
            // throwOnError is false, so the field is null when System.Data.Entity cannot be
            // loaded. GetService then never finds a match for a real type.
            dbProviderServicesType = Type.GetType ("System.Data.Common.DbProviderServices, System.Data.Entity, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", false);
        }

		private static Type dbProviderServicesType;

		/// <summary>
		/// An object of a type that inherits <see cref="T:System.Data.Common.DbProviderFactory"/>.
		/// </summary>
		public static JSONProviderFactory Instance;

        #region Overrides of DbProviderFactory

        /// <summary>
        /// Creates a new instance of a <see cref="JSONConnection"/>.
        /// </summary>
        /// <returns>A new instance of <see cref="JSONConnection"/>.</returns>
        public override DbConnection CreateConnection() {
            return new JSONConnection();
        }
        /// <summary>
        /// Creates a new instance of a  <see cref="JSONCommand"/> .
        /// </summary>
        /// <returns>A new instance of  <see cref="JSONCommand"/>.</returns>
        public override DbCommand CreateCommand() {
            return new JSONCommand();
        }
        /// <summary>
        /// Creates a new instance of a  <see cref="JSONConnectionStringBuilder"/>.
        /// </summary>
        /// <returns>A new instance of <see cref="JSONConnectionStringBuilder"/>.</returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new JSONConnectionStringBuilder();
        }
        /// <summary>
        /// Creates a new instance of a  <see cref="JSONParameter" /> .
        /// </summary>
        /// <returns>A new instance of  <see cref="JSONParameter"/>.</returns>
        public override DbParameter CreateParameter()
        {
            return new JSONParameter();
        }
        /// <summary>
        /// Creates a new instance of a  <see cref="JSONDataAdapter" />.
        /// </summary>
        /// <returns>A new instance of  <see cref="JSONDataAdapter"/>.</returns>
        public override DbDataAdapter CreateDataAdapter()
        {
            return new JSONDataAdapter();
        }
        /// <summary>
        /// Creates a new instance of a  <see cref="JSONCommandBuilder" />.
        /// </summary>
        /// <returns>A new instance of  <see cref="JSONCommandBuilder" />.</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new JSONCommandBuilder();
        }
        /// <summary>
        /// Data source enumeration is not supported.
        /// </summary>
        public override DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Code access permissions are not supported.
        /// </summary>
        public override CodeAccessPermission CreatePermission(PermissionState state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a fresh dictionary on every call. Keys are fixed strings, and a duplicate key
        /// would make Add throw.
        /// </summary>
        public static Dictionary<string, string> GetInformation(string platform)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            res.Add("Product", ProductInfo.GetValue("Product"));
            res.Add("Version", ProductInfo.GetValue("Version"));
            res.Add("Datasource", ProductInfo.GetValue("Datasource"));
            res.Add("NodeId", ProductInfo.GetValue("NodeId"));
            res.Add("HelpURL", ProductInfo.GetValue("HelpURL"));
            res.Add("SKU", ProductInfo.GetValue("SKU"));
            res.Add("Location", ProductInfo.GetValue("Location"));
            res.Add("Environment", ProductInfo.GetValue("Environment"));
            res.Add("AppCfg", ProductInfo.GetValue("AppCfg"));
            res.Add("MarketingCategory", ProductInfo.GetValue("MarketingCategory"));
            res.Add("RealDB", ProductInfo.GetValue("RealDB"));

            // The cache option and the data sync details are added only for the sync platform.
            if (PlatformFilter.Matches("sync", platform))
            {
                res.Add(global::EvdeFen.Sql.DbOptions.PreferredCacheOptions.ToString(), ConnectionConfig.Current.GetConfigAsString(global::EvdeFen.Sql.DbOptions.PreferredCacheOptions));
                res.Add("DataSyncVersion", ProductInfo.GetValue("DataSyncVersion"));
                res.Add("DataSyncCategory", ProductInfo.GetValue("DataSyncCategory"));
            }

            // The licence entry is left out for the cloudhub, enterprisehub and sync platforms,
            // and included for all others.
            if (!(PlatformFilter.Matches("cloudhub", platform) || PlatformFilter.Matches("enterprisehub", platform) || PlatformFilter.Matches("sync", platform)))
            {
                res.Add("License", ProductInfo.GetValue("License"));
            }
           
            return res;
        }

        object IServiceProvider.GetService(Type serviceType) {
            // Only the EF DbProviderServices request is answered. Every other service type returns
            // null.
            if (serviceType == dbProviderServicesType)
            {
                // Loading by full name requires that exact version and key. If the assembly is
                // missing, Assembly.Load throws FileNotFoundException to the caller.
                var efV6 = Assembly.Load("System.Data.CData.JSON.Entities.EF6, Version=22.0.0.40, Culture=neutral, PublicKeyToken=f57f3fbecba6b076");
                var efProviderInvariantServicesType = efV6.GetType("System.Data.CData.JSON.JSONProviderServices");

                // Reads the public static field Instance by reflection. A missing type or field,
                // or a null value, falls through to return null.
                if (efProviderInvariantServicesType?.GetField("Instance") is { } serviceInstance)
                    return serviceInstance.GetValue(null);
            }
            return null;
        }

        #endregion

    }
}
