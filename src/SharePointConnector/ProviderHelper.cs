/*
 * Empty class that declares no fields or methods.
 */
namespace SharePointConnector {
	internal class ProviderHelper {
	}
}
