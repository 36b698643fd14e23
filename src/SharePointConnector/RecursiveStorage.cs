/*
 * Wraps another storage and passes every call through, except that ListChildren can walk into
 * subfolders. When IncludeSubdirectories is true, each listed node for which IsCachingEnabled is
 * false is listed in turn, depth first, down to DirectoryRetrievalDepth levels, where -1 means no
 * limit. Each node is added before its children, so parents come before their contents.
 */
namespace SharePointConnector
{
	internal sealed class RecursiveStorage : IDocumentEditor, IStorage
	{
		private readonly IDocumentEditor inner;
		private readonly ConnectionSettings3 settings;
		private FilteredFileList files;
		private bool includeSubdirectories;
		private int maxDepth;
		
		public RecursiveStorage(IDocumentEditor inner, ConnectionSettings3 settings)
		{
			this.inner = inner;
			this.settings = settings;
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			inner.OpenStream(node);
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			// The result list and both settings are reset on each call, so one instance can be
			// listed again.
			files = ConnectionStringParser2.CreateEmptyFilter();
			
			includeSubdirectories = AttributeMatcher.ToBoolean(settings.GetProperty("IncludeSubdirectories"), false);
			maxDepth = AttributeMatcher.ParseInt(settings.GetProperty("DirectoryRetrievalDepth"), -1);
			AddNodes(inner.ListChildren(node), 0);
			
			return files;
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
			inner.MoveNode(source, target);
		}
		
		public void UploadNode(RequestDescriptor source, ByteSource2 content)
		{
			inner.UploadNode(source, content);
		}
		
		public void Release()
		{
			inner.Release();
		}
		
		private void AddNodes(ItemList<RequestDescriptor> nodes, int depth)
		{
			using (ItemEnumerator<RequestDescriptor> en = nodes.v()) {
				while (en.MoveNext())	{
					RequestDescriptor node = en.Current;
					
					files.Add(node);
					
					if ((! node.IsCachingEnabled()) && (includeSubdirectories)) {
						// Top-level entries are depth 0, so maxDepth 1 adds the grandchildren but
						// lists nothing below them; maxDepth 0 keeps only the first level.
						if ((maxDepth == -1) || (depth < maxDepth)) {
							AddNodes(inner.ListChildren(node), depth + 1);
						}
					}
				}
			}
		}
		
	}
	
}
