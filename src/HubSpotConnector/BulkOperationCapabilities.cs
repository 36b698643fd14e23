namespace HubSpotConnector
{
    using EvdeFen.Sql;

    internal class BulkOperationCapabilities : BulkCapabilitiesBase
    {
        #region ICustomizedCapabilities Implementation
        /// <summary>
        /// Returns custom capabilities.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="providerName"></param>
        /// <param name="tableName"></param>
        /// <returns>An array of custom capabilities.</returns>
        public string[] GetBulkOperations(string @scope, string @providerName, string @tableName)
        {
            // Standard and custom objects support bulk insert, delete and update.
            if ((StringUtil.EqualsIgnoreCase(@providerName, "HubspotV3") && (StringUtil.ContainsItem(HubSpotApiHelpers.StandardObjectNames, @tableName, true) || StringUtil.EndsWith(@tableName, "__c", true))))
            {
                return new string[] { "BULK_INSERT", "BULK_DELETE", "BULK_UPDATE"};
            }
            // EcommerceSettings supports bulk insert only.
            if (StringUtil.EqualsIgnoreCase(@providerName, "Hubspot") && StringUtil.EqualsIgnoreCase(@tableName, "EcommerceSettings"))
            {
                return new string[] { "BULK_INSERT" };
            }
            // Any other table gets an empty array, which means no bulk operations.
            return new string[0];
        }

        #endregion
    }
}
