namespace SharePointConnector {
  /// <summary>
  /// A schema file loaded from the schema-file store (ResultCacheStore.o): its api:info
  /// records.
  /// </summary>
  internal sealed class CachedResult {
    private readonly ItemList<JsonNodeBuilder> items;

    public CachedResult(ItemList<JsonNodeBuilder> items) {
      this.items = items;
    }

    public ItemList<JsonNodeBuilder> GetItems() { return items; }
  }
}
