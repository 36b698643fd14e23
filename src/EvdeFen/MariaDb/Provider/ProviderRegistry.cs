/*
 * Maps a provider name to a descriptor wrapped around a newly built property catalog. FindProvider
 * finds the name's position in ProviderNames, takes the key at that same index in CatalogKeys, and
 * CreateCatalog turns the key into a catalog instance. The two arrays are parallel, so their order
 * and length must stay in step.
 */
namespace EvdeFen.MariaDb.Provider
{
    using System;
    
    internal class ProviderRegistry
    {
        /// <summary>
        /// Entry i pairs with CatalogKeys[i]; for example "cloudhub" at index 1 maps to "datahubh",
        /// which builds a ConnectionPropertyCatalog.
        /// </summary>
        public static readonly string[] ProviderNames = new string[] {
                "ado",
                "cloudhub",
                "apiserver",
                "sync",
                "arcesb",
                "xls",
                "rssis",
                "bt"};
        
        private static readonly string[] CatalogKeys = new string[] {
                "ado",
                "datahubh",
                "odatah",
                "synch",
                "connector",
                "xls",
                "rssis",
                "bt"};
        
        public static ProviderDescriptor FindProvider(string name) {
            int index = -1;
            // The first match wins, compared in the current culture ignoring case, so "ADO" finds
            // index 0. A null name never matches, so it returns null.
            for (int i = 0; (i < ProviderNames.Length); i = (i + 1)) {
                if (ProviderNames[i].Equals(name, StringComparison.CurrentCultureIgnoreCase)) {
                    index = i;
                    break;
                }
            }
            if ((index == -1)) {
                return null;
            }
            PropertyCatalogBase catalog = CreateCatalog(CatalogKeys[index]);
            if ((catalog == null)) {
                return null;
            }
            // A new catalog and descriptor are built on every call; nothing is cached.
            return new ProviderDescriptor(catalog);
        }
        
        private static PropertyCatalogBase CreateCatalog(string key) {
            // Each of the eight CatalogKeys entries has a branch here, so the final null is
            // reached only for a key outside that list.
            if ("ado".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new ConnectionPropertyCatalog2();
            }
            if ("datahubh".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new ConnectionPropertyCatalog();
            }
            if ("odatah".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new MariaDbPropertyMetadata();
            }
            if ("synch".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new SyncProvider();
            }
            if ("connector".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new PropertyMetadataTable();
            }
            if ("xls".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new XlsProvider();
            }
            if ("rssis".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new PropertyMetadataCatalog();
            }
            if ("bt".Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                return new ConnectionPropertyCatalog3();
            }
            return null;
        }
    }
}
