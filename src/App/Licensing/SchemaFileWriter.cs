using System;
using System.IO;
using System.Text;

namespace App.Licensing
{
	/// <summary>
	/// Writes a generated schema file, creating its folder.
	/// </summary>
	internal static class SchemaFileWriter
	{
		/// <summary>
		/// Writes text to path as UTF-8; an existing file is replaced unless append is set.
		/// </summary>
		public static void Save(RequestContext context, string text, string path, int verbosity, bool append) {
			string directory = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(directory);
			if (append)
				File.AppendAllText(path, text, new UTF8Encoding(false));
			else
				File.WriteAllText(path, text, new UTF8Encoding(false));
			context.Log(verbosity, "Wrote the schema file " + path);
		}
	}
}
