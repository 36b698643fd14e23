/*
 * Holds no data; its only member is a parameterless constructor.
 */
namespace SharePointConnector
{
	class EmptyState
	{
		public EmptyState()
		{
		}
	}
}
