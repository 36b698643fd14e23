/*
 * Lists a Dropbox folder into a filtered file list. It follows list_folder pages through
 * list_folder/continue until the reply reports no more. The reply is streamed through JsonStream,
 * which calls jjP back for the top-level object and for each entry. jjP updates the paging cursor
 * and has_more, and adds one descriptor for each object that carries a .tag.
 */
using System;

namespace SharePointConnector
{
    internal sealed class FolderListing : ResultReceiver
	{
		private FilteredFileList files;
		private string cursor;
		private bool hasMore;
		public FilteredFileList ListFolder(ConnectionSettings3 session, string targetPath)
		{
			this.files = ConnectionStringParser2.BuildFileFilter(session);
			bool includeSubFolders = AttributeMatcher.ToBoolean(session.GetProperty("IncludeSubdirectories"), false);
			// DirectoryRetrievalDepth 0 forces a non-recursive listing even when
			// IncludeSubdirectories is on; other depth values are not used here.
			int depth = AttributeMatcher.ParseInt(session.GetProperty("DirectoryRetrievalDepth"), -1);
			if (depth == 0)
            {
                includeSubFolders = false;
            }
            targetPath = NormalizeFolderPath(targetPath);

			HttpRequest m = DropboxRequests.CreateRequest(session, false);
			// The first page sends the path and the recursive flag; later pages send only the
			// cursor.
			do
			{
				string url = "https://api.dropboxapi.com/2/files/list_folder";
				JsonBodyBuilder json = new JsonBodyBuilder();
				if (this.cursor != null)
				{
					url += "/continue";
                    json.h("/json/cursor", cursor, JsonValueWriters<JsonConstants>.String);
				} else
				{
                    json.h("/json/path", targetPath, JsonValueWriters<JsonConstants>.String);
                    json.h("/json/recursive", AttributeMatcher.Dy(includeSubFolders).ToLower(), JsonValueWriters<JsonConstants>.Boolean);
				}
				m.SetUrl(url);
				JsonStream stream = new JsonStream(session.GetContext());
				stream.SetResultHandler(this);
                ItemList<string> list = new ItemList<string>();
                list.Add("/json/");
                list.Add("/json/entries/");
                stream.SetPaths(list);
				HttpCallHandler method = new HttpCallHandler(m, stream);
				method.o(json.ToString());
				try
				{
					method.Post();
				}
				catch (ParseException e)
				{
					// A not_folder error ends the listing without failing and returns whatever was
					// gathered.
					if (AttributeMatcher.GetMessage(e).Contains("not_folder"))
                    {
                        hasMore = false;
                    } else
                    {
                        throw;
                    }
				}
				finally
				{
					method.T();
				}
			} while (hasMore && this.cursor!=null);
            return this.files;
		}

		public void jjP(ConnectionContext obj)
		{
			JsonNodeBuilder j = obj.GetOutput ();
			// Each delivered object overwrites cursor and hasMore, so the values held when Post
			// returns decide whether another page is fetched.
			this.cursor= j.jlu("cursor");
            hasMore = AttributeMatcher.ToBoolean(j.jlu("has_more"), false);
			if (j.jlu(".tag")!=null)
			{
				bool d="folder".Equals(j.jlu(".tag"));			
                // Entries without server_modified get -1. The descriptor stores path_lower without
                // its leading slash and passes !d, so folders are marked false.
                long modDate = !AttributeMatcher.IsNullOrEmpty(j.jlu("server_modified")) ? DateTimeValue2.G(j.jlu("server_modified")).jv() : -1;
                this.files.Add(new RequestDescriptor(StorageKind.Dropbox, StripLeadingSlash(j.jlu("path_lower")), j.jlu("name"), !d, modDate));
			}
		}

        /// <summary>
        /// Null or empty becomes "", which list_folder treats as the root; "docs/" becomes "/docs"
        /// and "/" becomes "".
        /// </summary>
        private static string NormalizeFolderPath(string path)
		{
            if (!AttributeMatcher.IsNullOrEmpty(path))
			{
				if (path[0] != '/')
					path = "/" + path;
				if (path[path.Length - 1] == '/')
                    path = StringHelper.Substring(path, 0, (path.Length - 1));
			}
			return AttributeMatcher.Coalesce(path, "");
		}
        private static string StripLeadingSlash(string path)
		{
            if (path.StartsWith("/"))
                path = StringHelper.Substring(path,1);
			return path;
		}

	}
}
