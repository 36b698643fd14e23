using System;

namespace SharePointConnector
{
	///<summary>
	/// Internal class to throw out custom error messages.
	///</summary>
	internal class ErrorMessages2 : ErrorBase
	{
		private LookupTable<string, string> messages;

		private ErrorMessages2() {
			messages = new LookupTable<string, string>();
			messages.MI("Column {0} is required","");
			messages.MI("Operator {0} not supported","");
		}

		private static ErrorMessages2 instance = new ErrorMessages2();

		///<summary>
		/// Method to build custom error description based on the property passed.
		///</summary>
		///<param name="code">Parameter representing the error code.</param>
		///<param name="message">Parameter representing error description.</param>
		///<param name="args">Parameter representing error item.</param>
		public static ConnectorException CreateException(string code, string message, params object[] args)
		{
			return ResourceHelper.D(instance, code, message, args);
		}

		///<summary>
		/// Method to match error code for custom error messages.
		///</summary>
		///<param name="code">Parameter representing the error code defined for custom error messages.</param>
		///<param name="message">Parameter representing the error message to print.</param>
		public string Localize(string code, string message)
		{
			string result = message;
			if (code.Equals(ResourceHelper.F))
			{
				string localized = messages.D(message);
				if (!AttributeMatcher.IsNullOrEmpty(localized))
				{
					result = localized;
				}
			}
			return result;
		}
	}
}
