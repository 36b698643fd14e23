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

		public string Translate(string key, string text)
		{
			string result = text;
			// Only texts under the ErrorFactory.F key are translated. A missing or empty
			// translation returns the text unchanged.
			if (key.Equals(ErrorFactory.F))
			{
				string translated = translations.D(text);
				if (!StringUtil.DT(translated))
				{
					result = translated;
				}
			}
			return result;
		}

		public static LookupTranslator Instance = new LookupTranslator();
	}

}
