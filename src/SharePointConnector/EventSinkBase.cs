/*
 * Gives a no-op base for event receivers: every listener interface is satisfied by empty virtual
 * handlers, and subclasses override only the events they care about. A few short non-virtual
 * overloads fill the missing arguments with null or false and forward to their fuller virtual
 * form, so a subclass handles both shapes of an event by overriding one method.
 */
namespace SharePointConnector
{
	/// <summary>
	/// An event whose handler is not overridden is dropped without error. The short forwarding
	/// methods are not virtual, so overriding their long form is the only way to react to them.
	/// </summary>
	internal abstract class EventSinkBase : SftpFileInfo, AED, ANV, IFtpListener, FileSource, CertificateSource, IBlobWriter, IRequestListener, HttpHandlerBase, EventSink, ILogHandler, IChunkSink
	{
		public virtual void OnFileEntry(string fileName, string filePath, int fileType, string permissions, long fileSize, string modifiedTime, string owner, string group, string linkTarget, bool isDirectory, bool isSymlink, int entryCount)
		{}
		
		public virtual void OnStatusInfo(string name, int code, int status)
		{}
		
		public virtual void OnAuthInfo(string user, string realm, string scheme, string parameters)
		{}
		
		public virtual void OnDataBlock(byte[] data)
		{}
		
		public virtual void OnErrorCode(int code, string description)
		{}
		
		public virtual void OnMessageHeader(string name, int code, string text)
		{}
		
		public virtual void OnAttribute(string name, string value, string type, bool isRequired, int index)
		{}
		
		public virtual void OnRawData(byte[] data)
		{}
		
		/// <summary>
		/// Parent is null and isLast is false, so an override of OnEntryDetails must accept a null
		/// parent.
		/// </summary>
		public void OnEntryNamed(string name, bool isDirectory, long size, string modified)
		{
			OnEntryDetails(null, name, isDirectory, size, modified, false);
		}
		
		/// <summary>
		/// Same route as OnEntryNamed, but the parent is kept; isLast is still reported as false.
		/// </summary>
		public void OnEntryWithParent(string parent, string name, bool isDirectory, long size, string modified)
		{
			OnEntryDetails(parent, name, isDirectory, size, modified, false);
		}
		
		public virtual void OnEntryDetails(string parent, string name, bool isDirectory, long size, string modified, bool isLast)
		{}
		
		public virtual void OnCode(int code, string message)
		{}
		
		public virtual void WriteBlobEntry(string name, string path, string contentType, string etag, string created, string modified, string owner, bool isFolder)
		{}
		
		/// <summary>
		/// Name and value arrive as null in OnSectionDetail when the event came through this form.
		/// </summary>
		public void OnSectionStart(int index)
		{
			OnSectionDetail(index, null, null);
		}
		
		public virtual void OnSectionDetail(int index, string name, string value)
		{}
		
		/// <summary>
		/// Detail and extra arrive as null in OnSummaryDetail.
		/// </summary>
		public void OnSummary(int count, string text)
		{
			OnSummaryDetail(count, text, null, null);
		}
		
		public virtual void OnSummaryDetail(int count, string text, string detail, string extra)
		{}
		
		public virtual void OnBitmap(int width, int height, bool[] bits)
		{}
		
		public virtual void OnPair(string name, string value)
		{}
		
		public virtual void WriteBlobIndex(int index, string name, string value)
		{}
		
		public virtual void OnProperty(string name, string value)
		{}
		
		public virtual void OnExtendedInfo(string first, string second, string third, string fourth, string fifth)
		{}
		
		public virtual void OnFullEntry(string name, string path, string type, long size, string created, string modified, string owner, string group, string permissions, bool isFolder, bool isHidden)
		{}
		
		public virtual void OnIdentifier(int index, string identifier)
		{}
		
		public virtual void OnDetailedEntry(int index, string name, string path, long size, string type, string created, string modified)
		{}
		
		public virtual void OnText(string text)
		{}
		
		public virtual void OnNamedText(string name, string text)
		{}
		
		public virtual void OnRange(int index, long start, long end, int count)
		{}
		
		public virtual void OnFlags(string name, bool[] flags)
		{}
		
		public virtual void OnItem(string name, string path, string type, int index, string owner, long size, string modified)
		{}
		
		public virtual void OnList(string[] items)
		{}
		
		public virtual void OnGroup(string name, string path, string type, string[] members, bool isDefault)
		{}
		
		public virtual void OnBinaryBlock(byte[] data, string name, string contentType, string encoding, string disposition, string charset, bool[] flags)
		{}
		
		public virtual void OnLabel(string label)
		{}
		
		public virtual void WriteBytes(byte[] data, string name, string contentType, string encoding, bool[] flags)
		{}
		
		public virtual void OnNote(string note)
		{}
		
		public virtual void OnDetailedNote(string title, string author, string date, string subject, string body, bool isRead)
		{}
		
		public virtual void OnCounted(string name, string contentType, string encoding, int count)
		{}
		
		/// <summary>
		/// Name and value arrive as null in OnIndexDetail.
		/// </summary>
		public void OnIndex(int index)
		{
			OnIndexDetail(index, null, null);
		}
		
		public virtual void OnIndexDetail(int index, string name, string value)
		{}
		
		public virtual void OnNamedIndex(string name, int index, string value)
		{}
		
		/// <summary>
		/// Position, length and data pass through unchanged; name, content type and flags arrive as
		/// null in OnChunkDetail.
		/// </summary>
		public void OnChunk(int index, long position, int length, byte[] data)
		{
			OnChunkDetail(index, null, null, position, length, data, null);
		}
		
		public virtual void OnChunkDetail(int index, string name, string contentType, long position, int length, byte[] data, bool[] flags)
		{}
		
		public virtual void WriteBlob(string parent, string name, string contentType, long size, string modified, string etag)
		{}
	}
	
}
