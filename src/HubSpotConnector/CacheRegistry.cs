/*
 * Keeps per-instance string entries beside a static table of string-keyed string tables shared by
 * all instances.
 */
namespace HubSpotConnector {
  internal partial class CacheRegistry {
    private static LookupTable<string, LookupTable<string, string>> sharedTables;
    private LookupTable<string, string> entries = new LookupTable<string, string>();

    /// <summary>
    /// Private, so only code inside the class can create instances.
    /// </summary>
    private CacheRegistry() {
    }
  }
}
