using System.Collections.Generic;

namespace SharePointConnector
{
	/// <summary>The SSOProperties of a connection as name/value pairs (names compared without case).</summary>
	internal class SettingsMap
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

		public bool ContainsKey(object key)
		{
			return key != null && values.ContainsKey(key.ToString());
		}

		public void MI(object key, string value)
		{
			values[key.ToString()] = value;
		}

		public string o(object key)
		{
			string value;
			return key != null && values.TryGetValue(key.ToString(), out value) ? value : null;
		}
	}
}
