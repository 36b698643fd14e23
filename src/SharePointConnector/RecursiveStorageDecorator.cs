/*
 * Adds recursive deletion to another editor and passes every other call through. Deleting a
 * descriptor whose IsCachingDisabled is true first lists its contents through the inner editor. In
 * recursive mode it deletes them depth-first, then the folder itself; otherwise it deletes only
 * the files of the whole subtree. To get that listing, it temporarily rewrites the listing
 * properties on the shared settings and restores them in a finally block.
 */
using System;

namespace SharePointConnector
{
    internal sealed class RecursiveStorageDecorator : IDocumentEditor,IStorage 
    {
        private readonly IDocumentEditor inner;
        private readonly ConnectionSettings3 settings;
        private readonly bool recursive;

        /// <summary>
        /// The two-argument form turns recursive mode on.
        /// </summary>
        public RecursiveStorageDecorator(IDocumentEditor connector,ConnectionSettings3 session):this(connector,session,true)
		{
			
		}
		public RecursiveStorageDecorator(IDocumentEditor connector,ConnectionSettings3 session,bool forDelete)
        {
            this.inner = connector;
            this.settings = session;
            this.recursive = forDelete;
        }
        public void OpenStream(RequestDescriptor parent)
        {
			inner.OpenStream(parent);
        }
        public FilteredFileList ListChildren(RequestDescriptor parent)
        {
            return inner.ListChildren(parent);
        }
        public void Close()
        {
			inner.Close();
		}
        public bool DeleteNode(RequestDescriptor file)
        {
			if (file.IsCachingDisabled ())
            {
                if (recursive)
                {
                    return DeleteRecursively(file);
                } else
                {
                    return DeleteFilesOnly(file);
                }
            }
			return inner.DeleteNode(file);		
        }
        private bool DeleteRecursively(RequestDescriptor dir)
        {
            try
            {
                bool success = true;
                bool oldISubDirs = AttributeMatcher.ToBoolean(this.settings.GetProperty("IncludeSubdirectories"), false);
                int oldDepth = AttributeMatcher.ParseInt(this.settings.GetProperty("DirectoryRetrievalDepth"), -1);
                string oldIncludeFiles = this.settings.GetProperty("IncludeFiles");
                string oldExcludeFiles = this.settings.GetProperty("ExcludeFiles");
                FilteredFileList flist;
				
                try
                {
                    // Lists direct children only, with every file included, so each level is
                    // visited by its own recursive call.
                    this.settings.SetProperty("DirectoryRetrievalDepth", "0");
                    this.settings.SetProperty("IncludeSubdirectories", "false");
                    this.settings.SetProperty("IncludeFiles", "*");
                    this.settings.SetProperty("ExcludeFiles", "");
                    flist = inner.ListChildren(dir);
                }
                finally
                {
                    // Restores parsed values: an unset IncludeSubdirectories comes back as "False"
                    // from bool.ToString, and an unset depth as "-1".
                    this.settings.SetProperty("IncludeSubdirectories", oldISubDirs + "");
                    this.settings.SetProperty("DirectoryRetrievalDepth", oldDepth+"");
                    this.settings.SetProperty("IncludeFiles", oldIncludeFiles);
                    this.settings.SetProperty("ExcludeFiles", oldExcludeFiles);
                } 
                if (flist!=null)
				foreach (RequestDescriptor f in flist)
				{
					// Entries with caching enabled are deleted directly and their result is
					// ignored; the others are recursed into. Once success is false, && skips
					// further recursion, but later direct deletes still run.
					if (f.IsCachingEnabled())
					{
                        inner.DeleteNode(f);
					} else
					{
                        success = success && DeleteRecursively(f);
					}
				}
                // The folder is deleted only if every recursive step succeeded; any exception
                // gives false.
                return success && inner.DeleteNode(dir);
            }
            catch (Exception e)
            {
                ConnectionStringParser2.LogException(this.settings.GetLogger(), e);
                return false;
            }
        }

        private bool DeleteFilesOnly(RequestDescriptor dir)
        {
            try
            {
                bool oldISubDirs = AttributeMatcher.ToBoolean(this.settings.GetProperty("IncludeSubdirectories"), false);
                int oldDepth = AttributeMatcher.ParseInt(this.settings.GetProperty("DirectoryRetrievalDepth"), -1);
                string oldIncludeFiles = this.settings.GetProperty("IncludeFiles");
                string oldExcludeFiles = this.settings.GetProperty("ExcludeFiles");
                FilteredFileList flist;
                try
                {
                    // The whole subtree is listed here, with these two values set through cB on
                    // the properties rather than SetProperty.
                    this.settings.GetProperties().cB("DirectoryRetrievalDepth", "-1");
                    this.settings.GetProperties().cB("IncludeSubdirectories", "true");
                    this.settings.SetProperty("IncludeFiles", "*");
                    this.settings.SetProperty("ExcludeFiles", "");
                    flist = inner.ListChildren(dir);
                }
                finally
                {
                    this.settings.GetProperties().cB("IncludeSubdirectories",oldISubDirs+"");
                    this.settings.GetProperties().cB("DirectoryRetrievalDepth", oldDepth+"");
                    this.settings.SetProperty("IncludeFiles", oldIncludeFiles);
                    this.settings.SetProperty("ExcludeFiles", oldExcludeFiles);
                }
                if (flist!=null)
                {
                    // An empty listing deletes the folder itself. Otherwise only entries with
                    // caching enabled are deleted, the first failure returns false, and the
                    // folders stay.
                    if (flist.GetCount()==0)
                        return inner.DeleteNode(dir);
                    foreach (RequestDescriptor f in flist)
                    {
                        if (f.IsCachingEnabled() && !inner.DeleteNode(f))
                        {
                            return false;

                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ConnectionStringParser2.LogException(this.settings.GetLogger(), e);
                return false;
            }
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
