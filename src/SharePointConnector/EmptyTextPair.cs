/*
 * Holds two private strings, which the constructor sets to empty.
 */
namespace SharePointConnector
{
	internal class EmptyTextPair
	{
		private string first;

		private string second;

		public EmptyTextPair()
		{
			this.first = "";
			second = "";
		}
	}
}
