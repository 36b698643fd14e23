using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Formats engine error messages and creates their exceptions.
	/// </summary>
	internal static class ErrorFormatter
	{
		public static string n(string format, params object[] args)
		{
			return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static xL R(string source, string format, params object[] args)
		{
			return new xL(source, n(format, args));
		}
	}
}
