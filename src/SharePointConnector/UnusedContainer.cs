/*
 * Declares nothing beyond a public parameterless constructor.
 */
namespace SharePointConnector
{
	internal class UnusedContainer
	{
		public UnusedContainer()
		{
		}
	}
}
