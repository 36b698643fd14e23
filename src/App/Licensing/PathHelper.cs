using System;

namespace App.Licensing
{
	internal static class PathHelper
	{
		/// <summary>
		/// Whether two paths name the same file: case and the kind of slash are ignored.
		/// </summary>
		public static bool IsSamePath(string a, string b) {
			if (a == null || b == null)
				return false;
			return String.Equals(a.Replace('\\', '/'), b.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase);
		}

		public static bool EndsWith(string path, string suffix) {
			return path != null && suffix != null && path.Replace('\\', '/').EndsWith(suffix.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The characters from start up to (not including) end.
		/// </summary>
		public static string Substring(string value, int start, int end) {
			return value.Substring(start, end - start);
		}
	}
}
