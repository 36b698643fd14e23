using System;

namespace SharePointConnector
{
	/// <summary>
	/// Container for commonly used request properties.
	/// </summary>
	internal class HdfsRequestParams
	{
		/// <summary>
		/// The operation to be executed
		/// </summary>
		internal HdfsOperationNames.WebHdfsOperation operation;

		/// <summary>
		/// The FileStream connection property.
		/// </summary>
		private ByteSource2 fileStream;

		/// <summary>
		/// The base URL of the service.
		/// </summary>
		private string url;

		/// <summary>
		/// The BlockSize connection property.
		/// </summary>
		private string blockSize;

		/// <summary>
		/// The file Content connection property.
		/// </summary>
		private string content;

		/// <summary>
		/// The CreateParent connection property.
		/// </summary>
		private string createParent;

		/// <summary>
		/// The Destination connection property.
		/// </summary>
		private string destination;

		/// <summary>
		/// The Encoding connection property.
		/// </summary>
		private string encoding;

		/// <summary>
		/// The FilePath connection property.
		/// </summary>
		private string filePath;

		/// <summary>
		/// The Group connection property.
		/// </summary>
		private string group;

		/// <summary>
		/// The NewLength connection property.
		/// </summary>
		private string newLength;

		/// <summary>
		/// The OldSnapshotName connection property.
		/// </summary>
		private string oldSnapshotName;

		/// <summary>
		/// The Overwrite connection property.
		/// </summary>
		private string overwrite;

		/// <summary>
		/// The Owner connection property.
		/// </summary>
		private string owner;

		/// <summary>
		/// The Path connection property.
		/// </summary>
		private string path;

		/// <summary>
		/// The Permission connection property.
		/// </summary>
		private string permission;

		/// <summary>
		/// The Recursive connection property.
		/// </summary>
		private string recursive;

		/// <summary>
		/// The SnapshotName connection property.
		/// </summary>
		private string snapshotName;

		/// <summary>
		/// The Sources connection property.
		/// </summary>
		private string sources;

		/// <summary>
		/// The Stream connection property.
		/// </summary>
		private ByteSource2 stream;

		/// <summary>
		/// The User connection property.
		/// </summary>
		private string user;

		/// <summary>
		/// The WriteToFile connection property.
		/// </summary>
		private string writeToFile;

		/// <summary>
		/// Initializes this request with the passed parameters for further
		/// processing.
		/// </summary>
		/// <param name="req"> the request from the user. </param>
		/// <param name="op"> the operation associated to the request. </param>
		public void Load(ConnectionContext req, HdfsOperationNames.WebHdfsOperation op)
		{
			// Load reads every property whatever the operation. Each command then chooses which of
			// them go into the query string.
			operation = op;

			url = req.GetInput("baseurl");
			blockSize = req.GetInput("BlockSize");
			content = req.GetInput("Content");
			createParent = req.GetInput("CreateParent");
			destination = req.GetInput("Destination");
			// Encoding defaults to "NONE" when it is empty.
			encoding = AttributeMatcher.Coalesce(req.GetInput("Encoding"), "NONE");
			filePath = req.GetInput("FilePath");
			fileStream = (ByteSource2)req.GetObject("stream:FileStream");
			group = req.GetInput("Group");
			newLength = req.GetInput("NewLength");
			oldSnapshotName = req.GetInput("OldSnapshotName");
			overwrite = req.GetInput("Overwrite");
			owner = req.GetInput("Owner");
			path = req.GetInput("Path");
			permission = req.GetInput("Permission");
			recursive = req.GetInput("Recursive");
			snapshotName = req.GetInput("SnapshotName");
			sources = req.GetInput("Sources");
			stream = (ByteSource2)req.GetObject("stream:Stream");
			user = req.GetInput("User");
			writeToFile = req.GetInput("WriteToFile");
		}

		/// <summary>
		/// The parameter list only ever grows. Calling AddParams twice on the same object repeats
		/// the parameters, so each command uses a new object.
		/// </summary>
		internal ItemList<NameValuePair2> queryParams = new ItemList<NameValuePair2>();

		/// <summary>
		/// Sets the base URL.
		/// </summary>
		public void SetBaseUrl(string baseUrl)
		{
			url = baseUrl;
		}

		/// <summary>
		/// Method called whenever a computation is required to get the final URL.
		/// </summary>
		public string BuildUrl()
		{
			return JoinUrl(url, path, queryParams);
		}

		public static string JoinUrl(string baseUrl, string relativePath, ItemList<NameValuePair2> query)
		{
			string fullUrl = baseUrl;
			if (!AttributeMatcher.IsNullOrEmpty(relativePath))
			{
				// Each path segment is encoded while the slashes are kept: the encoded form of "/"
				// is turned back into "/".
				relativePath = AttributeMatcher.DB(relativePath).Replace(AttributeMatcher.DB("/"), "/");
				// A leading slash is added when missing, and a trailing slash is always added. An
				// empty path leaves the base URL unchanged.
				fullUrl = fullUrl + (relativePath.StartsWith("/") ? "" : "/") + relativePath + (relativePath.EndsWith("/") ? "" : "/");
			}
			// No query string is added when the list is null or empty.
			if(query != null && query.GetCount() != 0)
			{
				fullUrl += DataTypeConverter.T(query, true);
			}

			return fullUrl;
		}

		/// <summary>
		/// Empty or null values are skipped, so optional properties never appear as empty
		/// parameters.
		/// </summary>
		public static void AddParam(ItemList<NameValuePair2> list, string name, string value)
		{ // Format the string
			if (!AttributeMatcher.IsNullOrEmpty(value))
			{
				list.Add(new NameValuePair2(name, value));
			}
		}

		/// <summary>
		/// Adds the required attributes.
		/// </summary>
		public void AddParams(string[] names, string[] values)
		{ // Format the string
			// The op parameter is always first. The names and values arrays must be the same
			// length and in the same order.
			AddParam(queryParams, "op", HdfsOperationNames.GetOperationName(operation));

			for (int i = 0; i < names.Length; i++)
			{
				AddParam(queryParams, names[i], values[i]);
			}
		}

		/// <returns> the stream </returns>
		public ByteSource2 GetContentStream()
		{
			return stream;
		}

		/// <returns> the fileStream </returns>
		public ByteSource2 GetFileStream()
		{
			return fileStream;
		}

		/// <returns> the blockSize </returns>
		public string GetBlockSize()
		{
			return blockSize;
		}

		/// <returns> the content </returns>
		public string GetContent()
		{
			return content;
		}

		/// <returns> the createParent </returns>
		public string GetCreateParent()
		{
			return createParent;
		}

		/// <returns> the destination </returns>
		public string GetDestination()
		{
			return destination;
		}

		/// <returns> the encoding </returns>
		public string GetEncoding()
		{
			return encoding;
		}

		/// <returns> the filePath </returns>
		public string GetFilePath()
		{
			return filePath;
		}

		/// <returns> the group </returns>
		public string GetGroup()
		{
			return group;
		}

		/// <returns> the newLength </returns>
		public string GetNewLength()
		{
			return newLength;
		}

		/// <returns> the oldSnapshotName </returns>
		public string GetOldSnapshotName()
		{
			return oldSnapshotName;
		}

		/// <returns> the overwrite </returns>
		public string GetOverwrite()
		{
			return overwrite;
		}

		/// <returns> the owner </returns>
		public string GetOwner()
		{
			return owner;
		}

		/// <summary>
		/// Sets the path.
		/// </summary>
		public void SetPath(string s)
		{
			path = s;
		}

		/// <returns> the permission </returns>
		public string GetPermission()
		{
			return permission;
		}

		/// <returns> the recursive </returns>
		public string GetRecursive()
		{
			return recursive;
		}

		/// <returns> the snapshotName </returns>
		public string GetSnapshotName()
		{
			return snapshotName;
		}

		/// <returns> the sources </returns>
		public string GetSources()
		{
			return sources;
		}

		/// <returns> the user </returns>
		public string GetUser()
		{
			return user;
		}

		/// <returns> the writeToFile </returns>
		public string GetWriteToFile()
		{
			return writeToFile;
		}

	}
}
