using System.IO;

namespace dgp220t
{
	/// <summary>
	/// A file system path: T exists, QQ is a file, QU is a folder, Q its name, U its folder, H the
	/// path, g the absolute path and QJ the files of a folder.
	/// </summary>
	internal sealed class eLL
	{
		private readonly string path;

		public eLL(string path)
		{
			this.path = path;
		}

		public bool T()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool QQ()
		{
			return File.Exists(path);
		}

		public bool QU()
		{
			return Directory.Exists(path);
		}

		public string Q()
		{
			return Path.GetFileName(path);
		}

		public string U()
		{
			return Path.GetDirectoryName(path);
		}

		public string H()
		{
			return path;
		}

		public eLL g()
		{
			return new eLL(Path.GetFullPath(path));
		}

		/// <summary>
		/// The full paths of the folder's files, in name order.
		/// </summary>
		public string[] QJ()
		{
			string[] files = Directory.GetFiles(path);
			System.Array.Sort(files, System.StringComparer.Ordinal);
			return files;
		}
	}
}
