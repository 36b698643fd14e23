using System;
using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// Turns errors raised below the public classes into the provider's DbException.
	/// </summary>
	internal static class ExceptionTranslator
	{
		/// <summary>
		/// A DbException passes unchanged; anything else is wrapped with its message and code 500.
		/// </summary>
		public static Exception Translate(Exception ex) {
			if (ex is DbException)
				return ex;
			return new DataException(500, PlatformFilter.GetExceptionMessage(ex), ex);
		}

		public static Exception Translate(int code, string message) {
			return new DataException(code, message, null);
		}

		public static Exception ProcessingError(int code, string message, Exception ex) {
			return new DataException(code, message, ex);
		}

		/// <summary>
		/// The error for a command used before its connection is set (code 240).
		/// </summary>
		public static Exception NotInitialized(int code) {
			return new DataException(code, "You must specify a connection object to execute the command.", null);
		}
	}
}
