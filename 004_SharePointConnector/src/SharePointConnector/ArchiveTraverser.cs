namespace SharePointConnector
{
	internal abstract partial class ArchiveTraverser
	{
		/// <summary>
		/// Archive readers that share a single interface so the traversal code need not know the
		/// format.
		/// </summary>
		internal sealed class TarArchiveReader : SslComponentDeltaFour, ArchiveTraverser.IArchiveReader
		{
		}
		internal sealed class ZipArchiveReader : SslComponentVictorFour, ArchiveTraverser.IArchiveReader
		{
		}
		/// <summary>
		/// A gzip file holds one member, so the count is always 1 and any entry name selects that
		/// member.
		/// </summary>
		internal sealed class GzipArchiveReader : SslComponentIndiaTwo, ArchiveTraverser.IArchiveReader
		{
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
		/// <summary>
		/// Expected order: Open, then Prepare, then for each extraction SetExtractFolder before
		/// SelectEntry, then Dispose.
		/// </summary>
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
