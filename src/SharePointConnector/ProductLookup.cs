/*
 * Resolves a public product name to a ProductInfo. Find matches the name case-insensitively
 * against ProductNames and takes the internal key at the same index in a parallel array.
 * GetDescriptor then maps that key to one property catalog instance, and unknown names give null.
 */
using System;
namespace SharePointConnector
{
    class ProductLookup
    {
        public static readonly string[] ProductNames = new string[] { "ado", "cloudhub", "apiserver", "sync", "arcesb", "xls", "rssis", "bt" };
        /// <summary>
        /// Must keep the same length and order as ProductNames, since Find reads it by the matched
        /// index; for example, "cloudhub" at index 1 maps to "datahubh".
        /// </summary>
        private static readonly string[] internalNames = new string[] { "ado", "datahubh", "odatah", "synch", "connector", "xls", "rssis", "bt" };

        public static ProductInfo Find(string name)
        {
            int index = -1;
            for (int i = 0; i < ProductNames.Length; i++)
            {
                // Compares with CurrentCultureIgnoreCase, so "XLS" matches "xls"; the first match
                // wins.
                if (ProductNames[i].Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                return null;
            }
            ProductDescriptor descriptor = GetDescriptor(internalNames[index]);
            if (descriptor == null)
            {
                return null;
            }
            // Wraps the descriptor in a new ProductInfo on every call.
            return new ProductInfo(descriptor);
        }

        /// <summary>
        /// Each key returns its catalog's shared instance; a key with no branch here makes Find
        /// return null even for a listed product name.
        /// </summary>
        private static ProductDescriptor GetDescriptor(string key)
        {
            if ("ado".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return ConnectionPropertyCatalog.Instance;
            }
            if ("datahubh".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return ExcelConnectionProperties2.Default;
            }
            if ("odatah".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return ExcelConnectionProperties.Instance;
            }
            if ("synch".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return ProviderPropertyCatalog.Instance;
            }
            if ("connector".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return ProviderProperties.Default;
            }
            if ("xls".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return ConnectionPropertyCatalog2.Instance;
            }
            if ("rssis".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return PropertyCatalog.Instance;
            }
            if ("bt".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                return PropertyCatalog2.Instance;
            }
            return null;
        }
    }
}
