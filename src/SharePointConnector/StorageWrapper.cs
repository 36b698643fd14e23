/*
 * Passes every storage call straight to an inner storage, except MoveNode, which is built from
 * this wrapper's own CopyNode and DeleteNode.
 */
namespace SharePointConnector
{
	internal class StorageWrapper : IDocumentEditor, IStorage
	{
		private readonly IDocumentEditor inner;
		
		public StorageWrapper(IDocumentEditor inner)
		{
			this.inner = inner;
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			inner.OpenStream(node);
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			return inner.ListChildren(node);
		}
		
		public void Close()
		{
			inner.Close();
		}
		
		public bool DeleteNode(RequestDescriptor node)
		{
			return inner.DeleteNode(node);
		}
		
		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			inner.CopyNode(source, target);
		}
		
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			// Move is a copy followed by a delete of the source; if the copy throws, no delete is
			// attempted, and the delete's result is not checked.
			CopyNode(source, target);
			DeleteNode(source);
		}
		
		public void UploadNode(RequestDescriptor source, ByteSource2 content)
		{
			inner.UploadNode(source, content);
		}
		
		public void Release()
		{
			inner.Release();
		}
		
	}
	
}
