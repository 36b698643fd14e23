/*
 * Two pass-through decorators that change only ListChildren. ParentFolderAddingStorage adds a
 * folder entry for every ancestor prefix of each listed item. DepthFilteringStorage drops items
 * deeper than the configured retrieval depth. All other operations go straight to the inner
 * editor.
 */
using System;
using System.Collections.Generic;

namespace SharePointConnector
{
    internal class ParentFolderAddingStorage : IDocumentEditor,IStorage 
    {
        private readonly IDocumentEditor inner;
        public ParentFolderAddingStorage(IDocumentEditor connector) 
        {
            this.inner = connector;
        }

        public void OpenStream(RequestDescriptor parent)
        {
			inner.OpenStream(parent);
        }

        public FilteredFileList ListChildren(RequestDescriptor parent)
        {
            // Holds every URI already added, listed items and synthesized prefixes alike, so each
            // folder is added once; matching is by exact URI.
            HashSet<string> checkedDirs = new HashSet<string>();
            FilteredFileList result = ConnectionStringParser2.CreateEmptyFilter();
            // Passed as Split's flag; it is true for storage types ConnectionTypeRegistry does not
            // know.
            bool acc_fwd_slash = !ConnectionTypeRegistry.IsKnownType(parent.GetStorageType());
            foreach (RequestDescriptor f in inner.ListChildren(parent))
            {
                result.Add(f);
                checkedDirs.Add(f.GetUri());
                string[] fname_parts = AttributeMatcher.Split(f.GetUri(),acc_fwd_slash,"/");
                if (fname_parts != null)
                {
                    string path_till_now = "";
                    // The last part is the item's own name and is skipped, so a/b/c.txt adds
                    // folder a/ named a and folder a/b/ named b.
                    for (int i = 0; i < fname_parts.Length - 1; i++)
                    {
                        var fnpi = fname_parts[i];
                        path_till_now = path_till_now + fnpi + "/";
                        RequestDescriptor fi = new RequestDescriptor(f.GetStorageType(), path_till_now, fnpi, RequestDescriptor.CacheMode.Folder);
                        if (!checkedDirs.Contains(fi.GetUri()))
                        {
                            checkedDirs.Add(fi.GetUri());
                            result.Add(fi);
                        }
                    }
                }
            }
            return result;

        }

        public void Close()
        {
			inner.Close();
        }

        public bool DeleteNode(RequestDescriptor file)
        {
			return inner.DeleteNode(file);
        }

		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			inner.CopyNode(source,target);
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			inner.MoveNode(source,target);
		}
		public void UploadNode(RequestDescriptor file, ByteSource2 content)
		{
			inner.UploadNode(file,content);	
		}
		public void Release()
        {
			inner.Release();
        }
    }

    /// <summary>
    /// Filtering runs after the inner listing, so the inner editor may still fetch deeper items
    /// than are returned.
    /// </summary>
    internal sealed class DepthFilteringStorage : IDocumentEditor,IStorage 
    {
        private readonly IDocumentEditor inner;
        private readonly ConnectionSettings3 settings;

        public DepthFilteringStorage(IDocumentEditor connector,ConnectionSettings3 session)
        {
			this.inner = connector;
			this.settings = session;
        }

        public void OpenStream(RequestDescriptor parent)
        {
			this.inner.OpenStream(parent);
        }

        public FilteredFileList ListChildren(RequestDescriptor parent)
        {
			FilteredFileList result = ConnectionStringParser2.CreateEmptyFilter();
            // IncludeSubdirectories false pins the depth to 0 whatever DirectoryRetrievalDepth
            // says; with it true, a depth of -1 keeps every item.
            bool list_sub_folders = AttributeMatcher.ToBoolean(settings.GetProperty("IncludeSubdirectories"), false);
            int depth = AttributeMatcher.ParseInt(settings.GetProperty("DirectoryRetrievalDepth"), -1);
            string ppath = parent.GetUri();
            
			if (list_sub_folders == false)
            {
				depth = 0;
		 	}			
            foreach (RequestDescriptor f in inner.ListChildren(parent))
            {
                // GetRelativeDepth measures depth from the parent's URI; a depth of 1 keeps items
                // at relative depths 0 and 1.
                if (ConnectionStringParser2.GetRelativeDepth(ppath, f) <= depth || depth == -1)
                    result.Add(f);

            }
            return result;

        }

        public void Close()
        {
            inner.Close();
        }

        public bool DeleteNode(RequestDescriptor file)
        {

            return inner.DeleteNode(file);
        }

		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			inner.CopyNode(source,target);
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			inner.MoveNode(source,target);
		}
		public void UploadNode(RequestDescriptor file, ByteSource2 content)
		{
			inner.UploadNode(file,content);	
		}
		public void Release()
        {
			inner.Release();
		}
    }

}
