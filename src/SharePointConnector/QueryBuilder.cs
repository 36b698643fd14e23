namespace SharePointConnector {
  /// <summary>
  /// A request to run a script (ResultCacheStore.G): the script's name and its arguments, which
  /// become the input record of the context it runs in.
  /// </summary>
  internal sealed class QueryBuilder {
    private readonly string name;
    private readonly JsonNodeBuilder input = new JsonNodeBuilder();

    private QueryBuilder(string name) {
      this.name = name;
    }

    /// <summary>A request for the named script with the arguments (name to value).</summary>
    public static QueryBuilder D(string name, PropertyDictionary arguments) {
      QueryBuilder request = new QueryBuilder(name);
      foreach (object key in arguments) {
        object value = arguments.Get(key);
        request.input.SetAttribute(System.Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture), value == null ? null : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
      }
      return request;
    }

    public JsonNodeBuilder GetInput() { return input; }
  }
}
