using System;
using System.Collections.Generic;

namespace App.Licensing
{
	/// <summary>
	/// Named text values of a procedure call or of a connection's settings; names ignore case.
	/// </summary>
	internal sealed class ConnectionParameters
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The value, or null when the name is not set.
		/// </summary>
		public string Get(string name) {
			string value;
			return values.TryGetValue(name, out value) ? value : null;
		}

		public void Set(string name, string value) {
			values[name] = value;
		}
	}
}
