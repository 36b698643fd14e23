using System.Data.Common;

namespace SharePointConnector {
  /// <summary>
  /// The base of the provider factories.
  /// </summary>
  public abstract class ProviderFactoryBase : DbProviderFactory {
  }
}
