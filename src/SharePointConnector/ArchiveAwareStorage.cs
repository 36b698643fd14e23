/*
 * Wraps an IDocumentEditor so that reads and listings can reach into archive files named in a
 * path. Every other operation passes straight to the inner editor. Reads go through a fresh
 * ArchiveFileReader and listings through a fresh NestedArchiveLister, and each of these shares the
 * same inner editor, settings and ResponseHandler.
 */
namespace SharePointConnector
{
	internal class ArchiveAwareStorage : IDocumentEditor, IStorage
	{
		private readonly IDocumentEditor inner;
		private readonly ConnectionSettings3 settings;
		private readonly ResponseHandler session;
		public ArchiveAwareStorage(IDocumentEditor inner, ConnectionSettings3 settings, ResponseHandler session)
		{
			this.inner = inner;
			this.settings = settings;
			this.session = session;
		}
		public void OpenStream(RequestDescriptor node)
		{
			new ArchiveFileReader(this.inner, this.settings, this.session).ProcessRequest(node);
		}
		/// <summary>
		/// A new lister is built for each call because it holds its result list as state.
		/// ProcessRequest must run before GetResults, or the result is only the filter built from
		/// the settings.
		/// </summary>
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			NestedArchiveLister lister = new NestedArchiveLister(this.inner, this.settings, this.session);
			lister.ProcessRequest(node);
			return lister.GetResults();
		}
		public void Close()
		{
			this.inner.Close();
		}
		public bool DeleteNode(RequestDescriptor node)
		{
			return this.inner.DeleteNode(node);
		}
		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			this.inner.CopyNode(source, target);
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			this.inner.MoveNode(source, target);
		}
		public void UploadNode(RequestDescriptor node, ByteSource2 content)
		{
			this.inner.UploadNode(node, content);
		}
		public void Release()
		{
			this.inner.Release();
		}
	}
}
