/*
 * Declares nothing beyond a public parameterless constructor.
 */
namespace SharePointConnector
{
	internal class PassthroughMarker
	{
		public PassthroughMarker()
		{
		}
	}
}
