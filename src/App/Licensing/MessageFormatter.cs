using System;
using System.Globalization;

namespace App.Licensing
{
	/// <summary>
	/// Formats provider messages; a message without arguments or with bad placeholders is returned as it is.
	/// </summary>
	internal class MessageFormatter
	{
		public static string Format(string message, object[] args) {
			if (args == null || args.Length == 0)
				return message;
			try {
				return String.Format(LocalizationSetup.MessageCulture, message, args);
			} catch (FormatException) {
				return message;
			}
		}

		public static string FormatMessage(string message, params object[] args) {
			return Format(message, args);
		}
	}
}
