using System;

namespace SharePointConnector
{
	internal class LookupTranslator : ErrorBase
	{
		private LookupTable<string, string> translations;

		protected internal LookupTranslator()
		{
			translations = new LookupTable<string, string>();
		}

		public string Localize(string key, string text)
		{
			string result = text;
			// Only texts under the ResourceHelper.F key are translated. A missing or empty
			// translation returns the text unchanged.
			if (key.Equals(ResourceHelper.F))
			{
				string translated = translations.D(text);
				if (!AttributeMatcher.IsNullOrEmpty(translated))
				{
					result = translated;
				}
			}
			return result;
		}

		public static LookupTranslator Instance = new LookupTranslator();
	}

}
