using System.Reflection;

namespace SharePointConnector {
  /// <summary>
  /// Wraps the caller's token store factory: CreateTokenStore(name) is called on it by name.
  /// </summary>
  internal class TokenStoreFactoryAdapter {
    private readonly object factory;

    public TokenStoreFactoryAdapter(object factory) { this.factory = factory; }

    public object CreateTokenStore(string name) {
      MethodInfo m = factory.GetType().GetMethod("CreateTokenStore", BindingFlags.Public | BindingFlags.Instance);
      return m == null ? null : m.Invoke(factory, new object[] { name });
    }
  }
}
