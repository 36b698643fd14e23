using System;

namespace App.Licensing
{
	/// <summary>
	/// One keyword=value pair read from a connection string. Name and Key are the same keyword.
	/// </summary>
	internal sealed class LicenseKeyEntry
	{
		public readonly string Key;
		public readonly string Value;

		public LicenseKeyEntry(string key, string value) {
			Key = key;
			Value = value;
		}

		public string Name {
			get { return Key; }
		}
	}
}
