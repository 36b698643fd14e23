/*
 * Declares an empty class whose only constructor does nothing.
 */
namespace SharePointConnector
{
	internal class PlaceholderSettings
	{
		public PlaceholderSettings()
		{
		}
	}
}
