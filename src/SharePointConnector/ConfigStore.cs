using System.Collections.Generic;

namespace SharePointConnector
{
	/// <summary>Values a connection keeps between its operations (temporary file path, team namespace, ...).</summary>
	internal class ConfigStore
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

		public object juu(string name)
		{
			object value;
			lock (values)
			{
				return values.TryGetValue(name, out value) ? value : null;
			}
		}

		public void VW(string name, object value)
		{
			lock (values)
			{
				values[name] = value;
			}
		}

		public object Get(string name)
		{
			return juu(name);
		}

		public void Put(string name, object value)
		{
			VW(name, value);
		}
	}
}
