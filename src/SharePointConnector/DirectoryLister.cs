/*
 * Lists one WebHDFS directory: ListDirectory sets up a ListStatus read and runs it with this
 * object as the row receiver, and each row that comes back through ReceiveRow becomes a
 * RequestDescriptor in the filtered list that ListDirectory returns.
 */
namespace SharePointConnector
{
	using System;
	
	internal class DirectoryLister : IConnectionCommand
	{
		private FilteredFileList files;
		private string basePath;
		
		public FilteredFileList ListDirectory(ConnectionSettings3 settings, string path, string baseUrl)
		{
			this.basePath = path;
			files = ConnectionStringParser2.BuildFileFilter(settings);
			
			JsonNodeBuilder properties = settings.GetProperties();
			properties.cB("baseurl", baseUrl);
			properties.cB("Path", (basePath.Length == 0) ? "/" : basePath);
			properties.cB("repeatelementxpath", "/json/FileStatuses/FileStatus");
			
			// The slash is added only after "Path" has been set, so the request uses the path as
			// given while children get the form "data/" + "a.csv"; an empty path stays empty, so
			// children are bare suffixes.
			if ((! AttributeMatcher.IsNullOrEmpty(basePath)) && (! basePath.EndsWith("/"))) {
				this.basePath += "/";
			}
			
			settings.GetContext().ExecuteCommand(new ReadOperation(HdfsOperationNames.WebHdfsOperation.ListStatus), properties, this);
			
			return files;
		}
		
		public void ReceiveRow(JsonNodeBuilder entry)
		{
			string pathSuffix = entry.jlu("pathSuffix");
			bool isFile = AttributeMatcher.EqualsIgnoreCase(entry.jlu("type"), "FILE");
			
			// A FILE entry with no suffix has no name to add, so it is skipped.
			if ((isFile) && (AttributeMatcher.IsNullOrEmpty(pathSuffix))) {
				return;
			}
			
			string path = this.basePath + pathSuffix;
			
			files.Add(new RequestDescriptor(StorageKind.WebHdfs, path, pathSuffix, isFile, AttributeMatcher.ParseLong(entry.jlu("modificationtime"), -1L)));
		}
		
	}
	
}
