using System;
using System.Text;

namespace App.Licensing
{
	/// <summary>
	/// Reads keyword=value pairs of a connection string one at a time. Pairs are separated by ';';
	/// a value may be quoted with ' or ", a doubled quote standing for one. Keywords are trimmed.
	/// </summary>
	internal sealed class ConnectionKeyReader
	{
		private readonly string text;
		private int pos;

		public ConnectionKeyReader(string connectionString) {
			text = connectionString ?? "";
		}

		public LicenseKeyEntry Next() {
			return ReadNext();
		}

		/// <summary>
		/// The next pair, or null at the end. A part without '=' is an error.
		/// </summary>
		public LicenseKeyEntry ReadNext() {
			while (pos < text.Length && (text[pos] == ';' || Char.IsWhiteSpace(text[pos])))
				pos++;
			if (pos >= text.Length)
				return null;
			int eq = text.IndexOf('=', pos);
			int semicolon = text.IndexOf(';', pos);
			if (eq < 0 || (semicolon >= 0 && semicolon < eq))
				throw new ArgumentException(MessageFormatter.Format("Format of the initialization string does not conform to specification starting at index {0}.", new object[] { pos }));
			string key = text.Substring(pos, eq - pos).Trim();
			pos = eq + 1;
			while (pos < text.Length && text[pos] == ' ')
				pos++;
			StringBuilder value = new StringBuilder();
			if (pos < text.Length && (text[pos] == '\'' || text[pos] == '"')) {
				char quote = text[pos++];
				while (pos < text.Length) {
					if (text[pos] == quote) {
						if (pos + 1 < text.Length && text[pos + 1] == quote) {
							value.Append(quote);
							pos += 2;
							continue;
						}
						pos++;
						break;
					}
					value.Append(text[pos++]);
				}
				while (pos < text.Length && text[pos] != ';')
					pos++;
				return new LicenseKeyEntry(key, value.ToString());
			}
			int end = text.IndexOf(';', pos);
			if (end < 0)
				end = text.Length;
			string raw = text.Substring(pos, end - pos).Trim();
			pos = end;
			return new LicenseKeyEntry(key, raw);
		}
	}
}
