using System;
using System.Globalization;

namespace App.Licensing
{
	/// <summary>
	/// The language of the provider's messages.
	/// </summary>
	internal static class LocalizationSetup
	{
		internal static CultureInfo MessageCulture = CultureInfo.InvariantCulture;

		public static void SetSystemLocale(string language) {
			MessageCulture = CultureInfo.GetCultureInfo(language);
		}
	}
}
