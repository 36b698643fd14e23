using System.IO;
using System.IO.Compression;

namespace SharePointConnector
{
	/// <summary>
	/// The gzip component: Open names the .gz file, Prepare reads the member name from its header
	/// (or the file name without ".gz"), D() returns it and y() writes the decompressed member into
	/// the extract folder.
	/// </summary>
	internal class GzipExtractor
	{
		private string archivePath;

		private string memberName;

		private string extractFolder;

		public void Open(string path)
		{
			archivePath = path;
		}

		public void Prepare()
		{
			memberName = null;
			using (FileStream file = new FileStream(archivePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] header = new byte[10];
				if (file.Read(header, 0, 10) == 10 && header[0] == 0x1f && header[1] == 0x8b && (header[3] & 0x08) != 0)
				{
					if ((header[3] & 0x04) != 0)
					{
						int extra = file.ReadByte() | (file.ReadByte() << 8);
						file.Seek(extra, SeekOrigin.Current);
					}
					System.Text.StringBuilder name = new System.Text.StringBuilder();
					int c;
					while ((c = file.ReadByte()) > 0)
					{
						name.Append((char) c);
					}
					memberName = name.ToString();
				}
			}
			if (string.IsNullOrEmpty(memberName))
			{
				string name = Path.GetFileName(archivePath);
				int dot = name.LastIndexOf('.');
				memberName = dot > 0 ? name.Substring(0, dot) : name;
			}
		}

		public string D()
		{
			return memberName;
		}

		public void SetExtractFolder(string folder)
		{
			extractFolder = folder;
		}

		public void y()
		{
			string target = Path.Combine(extractFolder ?? Path.GetDirectoryName(archivePath), memberName);
			using (FileStream input = new FileStream(archivePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
			using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
			{
				gzip.CopyTo(output);
			}
		}

		public void Dispose()
		{
			archivePath = null;
			memberName = null;
		}
	}
}
