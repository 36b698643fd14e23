/*
 * Plain holder for three public strings, name, key and value, filled by the constructor or
 * directly.
 */
namespace SharePointConnector
{
	internal class StringTriple
	{
		public StringTriple()
		{
		}//StringTriple

		public StringTriple(string aName, string aKey, string aValue)
		{
			Name=aName;
			Key=aKey;
			Value=aValue;
		}//StringTriple

		public string Name;

		public string Key;

		public string Value;
	}//StringTriple
}
