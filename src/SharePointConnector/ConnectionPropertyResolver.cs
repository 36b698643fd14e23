using System;

namespace SharePointConnector
{
	/// <summary>
	/// Resolves the messages returned by the server and maps exceptions.
	/// </summary>
	internal class ConnectionPropertyResolver : ResourceBase
    {

		/// <summary>
		/// The known messages.
		/// </summary>
		private ValueMap<string, string> response;

		/// <summary>
		/// Constructor to create new instances
		/// </summary>
		protected internal ConnectionPropertyResolver()
		{
			response = new ValueMap<string, string>();
		}

		/// <summary>
		/// Swaps a server message for its known replacement, but only when the source matches
		/// ResourceHelper.F and a replacement is not empty. In every other case the message is
		/// returned unchanged.
		/// </summary>
		public string Localize(string source, string message)
		{
			string res = message;
			if (source.Equals(ResourceHelper.F))
			{
				string found = response.D(message);
				if (!AttributeMatcher.IsNullOrEmpty(found))
				{
					res = found;
				}
			}
			return res;
		}

		/// <summary>
		/// Wraps the exception into a connector exception.
		/// </summary>
		/// <param name="error"> the original exception. </param>
		public static ParseException MapException(Exception error)
		{
			// Every wrapped exception carries code 300, and the text comes from the original
			// error.
			return new ParseException("300", AttributeMatcher.GetMessage(error));
		}

		/// <summary>
		/// A shared instance that is created once, when the class is first used.
		/// </summary>
		public static ConnectionPropertyResolver Instance = new ConnectionPropertyResolver();
	}
}
