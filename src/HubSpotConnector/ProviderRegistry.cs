/*
 * Turns a public provider name into a ProviderHandle. The name is matched case-insensitively under
 * the current culture against ProviderNames. The internal name at the same position then picks
 * which concrete provider to build. An unmatched name, or an internal name that builds no
 * provider, yields null rather than an exception.
 */
using System;

namespace HubSpotConnector
{
	internal class ProviderRegistry
	{
		/// <summary>
		/// Parallel to InternalNames: entry i here selects entry i there, so both arrays must keep
		/// the same length and order; for example "cloudhub" at index 1 maps to "datahubh".
		/// </summary>
		public static readonly string[] ProviderNames = new string[8] { "ado", "cloudhub", "apiserver", "sync", "arcesb", "xls", "rssis", "bt" };

		private static readonly string[] InternalNames = new string[8] { "ado", "datahubh", "odatah", "synch", "connector", "xls", "rssis", "bt" };

		public static ProviderHandle Find(string name)
		{
			// Stays -1 when nothing matches; the break keeps the first match, so a duplicate
			// public name would never be reached.
			int index = -1;
			for (int i = 0; i < ProviderNames.Length; i++)
			{
				if (ProviderNames[i].Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					index = i;
					break;
				}
			}
			if (index == -1)
			{
				return null;
			}
			// Any internal name without a branch in CreateProvider gives null here, which is
			// passed on to the caller as null.
			ProviderBase provider = CreateProvider(InternalNames[index]);
			if (provider == null)
			{
				return null;
			}
			return new ProviderHandle(provider);
		}

		private static ProviderBase CreateProvider(string name)
		{
			if ("ado".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new ConnectionPropertyCatalog2();
			}
			if ("datahubh".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new PropertyMetadataTable();
			}
			if ("odatah".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new ODataHProvider();
			}
			if ("synch".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new ConnectionPropertyDefinitions();
			}
			if ("connector".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new ConnectionPropertyCatalog();
			}
			if ("xls".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new XlsProvider();
			}
			if ("rssis".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new RssisProvider();
			}
			if ("bt".Equals(name, StringComparison.CurrentCultureIgnoreCase))
			{
				return new PropertyCatalog();
			}
			return null;
		}
	}
}
