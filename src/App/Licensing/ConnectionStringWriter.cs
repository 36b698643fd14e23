using System;
using System.Text;

namespace App.Licensing
{
	/// <summary>
	/// Builds a connection string from keyword/value pairs, quoting values that need it.
	/// </summary>
	internal sealed class ConnectionStringWriter
	{
		private readonly StringBuilder sb = new StringBuilder();

		/// <summary>
		/// A null value is left out.
		/// </summary>
		public void Append(string key, string value) {
			if (value == null)
				return;
			if (sb.Length > 0)
				sb.Append(';');
			sb.Append(key).Append('=');
			if (value.IndexOfAny(new char[] { ';', '\'', '"' }) >= 0 || value.Trim() != value)
				sb.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
			else
				sb.Append(value);
		}

		public string Build() {
			return sb.ToString();
		}
	}
}
