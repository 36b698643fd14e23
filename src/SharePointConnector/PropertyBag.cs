using System.Collections.Generic;

namespace SharePointConnector
{
	/// <summary>
	/// Name/value pairs handed to a child context's builder (IContextBuilder.gp); a name that ends
	/// in "#n" is the n-th value of that name.
	/// </summary>
	internal class PropertyBag
	{
		private readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

		public void HX(string name, string value)
		{
			pairs.Add(new KeyValuePair<string, string>(name, value));
		}

		public int a(string name)
		{
			int count = 0;
			foreach (KeyValuePair<string, string> pair in pairs)
			{
				if (string.Equals(pair.Key, name, System.StringComparison.OrdinalIgnoreCase))
				{
					count++;
				}
			}
			return count;
		}

		public string x(string name)
		{
			foreach (KeyValuePair<string, string> pair in pairs)
			{
				if (string.Equals(pair.Key, name, System.StringComparison.OrdinalIgnoreCase))
				{
					return pair.Value;
				}
			}
			return null;
		}

		internal List<KeyValuePair<string, string>> Pairs()
		{
			return pairs;
		}
	}
}
