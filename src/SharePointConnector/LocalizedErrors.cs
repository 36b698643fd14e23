/*
 * Supplies the single LocalizedErrors instance that ResourceHelper uses to build localized
 * ParseExceptions. Localize returns a mapped translation only when the language equals
 * ResourceHelper.F and the map holds a non-empty entry for the message. In every other case the
 * original text comes back unchanged.
 */
using System;

namespace SharePointConnector
{
	internal class LocalizedErrors : ResourceBase
	{
		public static LocalizedErrors Instance;

		/// <summary>
		/// Keys are the original message texts, and values are their replacements.
		/// </summary>
		private ValueMap<string, string> messages;

		static LocalizedErrors()
		{
			Instance = new LocalizedErrors();
		}

		protected internal LocalizedErrors() => this.messages = new ValueMap<string, string>();

		public string Localize(string language, string message)
		{
			var localizedMessage = message;
			// language.Equals is called on the argument, so a null language throws
			// NullReferenceException.
			if (language.Equals(ResourceHelper.F))
			{
				var text = this.messages.D(message);
				if (!AttributeMatcher.IsNullOrEmpty(text))
				{
					localizedMessage = text;
				}
			}

			return localizedMessage;
		}

		/// <summary>
		/// Other classes here build errors this way, passing a source tag such as "OKTA" or "CROWD"
		/// and the English message.
		/// </summary>
		public static ParseException CreateException(string source, string message, params object[] args)
		{
			return ResourceHelper.D(Instance, source, message, args);
		}
	}
}
