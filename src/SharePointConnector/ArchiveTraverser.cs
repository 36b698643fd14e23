/*
 * Adapts the zip, tar and gzip extractor classes to IArchiveReader. That small interface is what
 * the traversers use to open an archive, enumerate entry names and extract one named entry into a
 * chosen folder.
 */
namespace SharePointConnector
{
	internal abstract partial class ArchiveTraverser
	{
		internal sealed class TarArchiveReader : TarExtractor, ArchiveTraverser.IArchiveReader
		{
		}
		internal sealed class ZipArchiveReader : ZipPackage, ArchiveTraverser.IArchiveReader, ZipCallbacks
		{
			private string extractFolder;
			private System.IO.Stream output;
			public ZipArchiveReader() : base(null, null) { D(this); }
			public void Open(string path) { SetArchiveFile(path); }
			public void Prepare() { ReadEntries(); }
			public int GetEntryCount() { return CountEntries(); }
			public string GetEntryName(int index) { return y(index); }
			public void SetExtractFolder(string folder) { extractFolder = folder; }
			/// <summary>
			/// Creates the entry's parent folders under extractFolder, so SetExtractFolder must be
			/// called first; '/' in the name becomes the platform separator. output is set only
			/// while ExtractEntry runs, which is when OnData writes each chunk to it.
			/// </summary>
			public void SelectEntry(string name)
			{
				string target = System.IO.Path.Combine(extractFolder, name.Replace('/', System.IO.Path.DirectorySeparatorChar));
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
				using (output = new System.IO.FileStream(target, System.IO.FileMode.Create, System.IO.FileAccess.Write))
				{
					ExtractEntry(name);
				}
				output = null;
			}
			public void OnData(byte[] data, string entry, long bytesExtracted, int percent) { output.Write(data, 0, data.Length); }
		}
		internal sealed class GzipArchiveReader : GzipExtractor, ArchiveTraverser.IArchiveReader
		{
			/// <summary>
			/// Reports one member whatever the archive holds, and GetEntryName likewise ignores its
			/// index.
			/// </summary>
			public int GetEntryCount()
			{
				return 1;
			}
			public string GetEntryName(int index)
			{
				return this.D();
			}
			public void SelectEntry(string name)
			{
				this.y();
			}
		}
		internal interface IArchiveReader
		{
			void Open(string path);
			void Prepare();
			int GetEntryCount();
			string GetEntryName(int index);
			void SelectEntry(string name);
			void SetExtractFolder(string folder);
			void Dispose();
		}
	}
}
