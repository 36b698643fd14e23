using System.IO;
using System.Text;

namespace MongoDriver
{
	/// <summary>
	/// Writes text files.
	/// </summary>
	internal static class FileHelper
	{
		/// <summary>
		/// Writes the file anew (the only mode) with the text in the encoding numbered 0 (ASCII), 1 (UTF-16) or 2 (UTF-8 without a
		/// byte order mark), creating the folder when needed.
		/// </summary>
		public static void WriteAllText(WriteMode mode, string text, string path, int encoding)
		{
			Encoding charset = encoding == 0 ? Encoding.ASCII : encoding == 1 ? Encoding.Unicode : new UTF8Encoding(false);
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(path, text, charset);
		}
	}
}
