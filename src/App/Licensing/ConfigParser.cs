using System;
using System.Collections.Generic;

namespace App.Licensing
{
	/// <summary>
	/// The settings of a Config call, written like a connection string: name=value;...
	/// </summary>
	internal sealed class ConfigParser
	{
		internal readonly List<LicenseKeyEntry> Entries = new List<LicenseKeyEntry>();

		public ConfigParser(string config) {
			ConnectionKeyReader reader = new ConnectionKeyReader(config);
			LicenseKeyEntry entry;
			while ((entry = reader.ReadNext()) != null)
				Entries.Add(entry);
		}
	}
}
