/*
 * Holds no members, and its private constructor prevents creating instances.
 */
namespace SharePointConnector
{
	internal class ProviderUtilities
	{
		private ProviderUtilities()
		{
		}
	}
}
