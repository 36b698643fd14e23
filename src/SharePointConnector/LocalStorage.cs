/*
 * Serves files and folders from the local file system. ListChildren turns a folder listing into
 * RequestDescriptors, OpenStream takes the stream preset in the settings or opens the file and
 * copies it to the handler in 10240-byte chunks, Close sets a flag that stops that copy loop, and
 * Release finishes the handler and closes the stream only if this class opened it. DeleteNode and
 * CopyNode go through AttributeMatcher; move and upload throw.
 */
namespace SharePointConnector
{
using System;
using EvdeFen.Sql;
	
	internal class LocalStorage : IDocumentEditor, IStorage
	{
		private IBinaryStream stream;
		private readonly ResponseHandler handler;
		private readonly ConnectionSettings3 settings;
		/// <summary>
		/// Set only by Close and never reset; CopyToHandler checks it before each read, so a closed
		/// instance stops streaming and will not stream again.
		/// </summary>
		private bool aborted;
		
		public LocalStorage(ConnectionSettings3 settings, ResponseHandler handler)
		{
			this.settings = settings;
			this.handler = handler;
		}
		
		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			settings.GetConnection().f(LogLevel.F, "ListFilesFromLocalFolder");
			
			try {
				string folderPath = node.GetUri();
				
				// The trailing separator lets folderPath + name form child paths; subfolders get
				// one too, so "C:\data" with subfolder "sub" yields "C:\data\sub\" and can be
				// listed again.
				if (! folderPath.EndsWith(LocalFile.Separator())) {
					folderPath += LocalFile.Separator();
				}
				
				FilteredFileList list = ConnectionStringParser2.BuildFileFilter(settings);
				
				string[] names = ListDirectoryEntries(settings.GetConnection(), folderPath);
				
				// With no names the empty filtered list is returned rather than an error.
				if (names == null) {
					return list;
				}
				
				string folder = AttributeMatcher.f(folderPath);
				
				foreach (string s in names) {
					LocalFile entry = new LocalFile(folder, s);
					
					string path = folderPath + s;
					
					if (entry.IsDirectory()) {
						path += LocalFile.Separator();
					}
					
					list.Add(new RequestDescriptor(settings.GetStorageType(), path, s, entry.IsFile(), entry.LastModified()));
				}
				
				return list;
			} catch (Exception e) {
				throw ErrorMapper.ToServiceException(e);
			}
		}
		
		/// <summary>
		/// Both a thrown exception and a null listing become a ParseException passed to
		/// connection.SM with 1; the result then goes through AttributeMatcher.yp before it is
		/// returned.
		/// </summary>
		private static string[] ListDirectoryEntries(ConnectionContext2 connection, string folderPath)
		{
			string[] result = null;
			
			string path = AttributeMatcher.f(folderPath);
			ParseException error = null;
			
			try { 
				result = (new LocalFile(path)).List();
			} catch (Exception ex) {
				error = new ParseException("", AttributeMatcher.GetMessage(ex), ex);
			}
			
			if (result == null) {
				if (error == null) {
					error = new ParseException("", AttributeMatcher.DM("An error occurred while attempting to list the files and folders in the specified directory '{0}'.", folderPath));
				}
			}
			
			if (error != null) {
				connection.SM(error, 1);
			}
			
			result = AttributeMatcher.yp(result);
			
			return result;
		}
		
		public void OpenStream(RequestDescriptor node)
		{
			try {
				if (settings.GetRowStream() != null) {
					stream = settings.GetRowStream();
				} else {
					settings.GetConnection().f(LogLevel.F, "ReadFromLocalFile");
					ConnectionStringParser2.ValidateFilePath(node.GetUri());
					// The buffer size follows RowScanDepth: the default 1000 gives 1000 × 2048 =
					// 2,048,000 bytes.
					int rowScanDepth = AttributeMatcher.ParseInt(settings.GetProperty("RowScanDepth"), 1000);
					stream = StreamFactory.p(node.GetUri(), false, rowScanDepth * 2048);
				}
				
				// A readable stream is rewound, so a preset row stream that was read before is
				// copied from its start.
				if (stream.CanRead()) {
					stream.SeekTo(0L, System.IO.SeekOrigin.Begin);
				}
				
				CopyToHandler();				
			} catch (Exception e) {
				throw ErrorMapper.ToServiceException(e);
			}
		}
		
		public void Close()
		{
			aborted = true;
			
			if (handler != null) {
				handler.Abort();
			}
		}
		
		public bool DeleteNode(RequestDescriptor node)
		{
			settings.GetConnection().f(LogLevel.F, "DeleteLocalFile");
			
			if (AttributeMatcher.gZ(node.GetUri())) {
				return AttributeMatcher.gU(node.GetUri());
			}
			
			return AttributeMatcher.gp(node.GetUri());
		}
		
		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			AttributeMatcher.L(source.GetUri(), target.GetUri(), true);
		}
		
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
		}
		
		public void UploadNode(RequestDescriptor source, ByteSource2 content)
		{
			throw new ProviderException("The 'UPLOAD' operation is not supported for this storage.");
		}
		
		public void Release()
		{
			if (handler != null) {
				handler.Finish();
			}
			
			// A stream supplied by the settings belongs to the caller and is left open; errors
			// while closing are ignored.
			if (settings.GetRowStream() == null) {
				if (stream != null) {
					try {
						stream.CloseStream();
					} catch (Exception) {}
				}
			}
		}
		
		public static StorageKind[] GetSupportedKinds()
		{
			return new StorageKind[] { StorageKind.LocalFile, StorageKind.LocalFolder };
		}
		
		private void CopyToHandler()
		{
			int bufferSize = 10240;
			
			byte[] buffer = new byte[bufferSize];
			long position = 0;
			
			int numBytes;
			
			// Position is the running total of bytes sent: two reads of 10240 and 500 report
			// positions 10240 and 10740.
			while ((! aborted) && ((numBytes = stream.ReadBuffer(buffer, 0, bufferSize)) > 0)) {
				position += numBytes;
				handler.WriteData(1, position, 0, buffer, 0, numBytes);
			}
			
			// Called after the loop even when Close ended it early.
			handler.OnSectionStart(1);
		}
		
	}
	
}
