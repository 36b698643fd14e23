/*
 * Provides FTP and FTPS storage on top of FtpConnectionBase, plus a resumable uploader for Google
 * Cloud Storage. FtpConnection takes host, port, credentials, timeout, SSL, security and firewall
 * options from the session, and routes server replies to a listener or to the log. FtpStorage
 * drives one such connection for listing, deleting and uploading. Before an upload, it creates
 * missing parent folders by walking up to the nearest folder that lists successfully.
 * GCloudUploadManager opens a resumable session, then sends the data in Content-Range chunks to
 * the returned location.
 */
using System;
using System.IO;

namespace SharePointConnector
{
    internal sealed class FtpConnection : FtpConnectionBase,ConnectionConfigurator.IDirectoryTransfer,ConnectionConfigurator.IFirewallSettings,ConnectionConfigurator.ISslSettings,ConnectionConfigurator.IOptionSink 
    {
        private readonly EvdeFen.Sql.ILogger logger;
		private readonly SslCertificateHandler certificateHandler;
		private IFtpListener eventTarget;

		public FtpConnection(ConnectionSettings3 session)
		{
            logger = session.GetLogger();
            this.certificateHandler = new SslCertificateHandler(this, session);

            this.y(true);
            e(2);
            this.o(session.GetPropertyOrDefault("host", ""));
            // int.Parse throws on a non-numeric port; 21 applies only when the property is absent.
            T(int.Parse(session.GetPropertyOrDefault("port", "21")));
            if ("true".Equals(session.GetStringOrDefault("secure", "").ToLower()))
            {
                SetSslStartMode(0);
            }

            p(session.GetProperty("user"));
            f(session.GetProperty("password"));
            J(session.GetIntProperty("Timeout", 60));
			// Storage type FTP overrides the secure flag above with mode 3. Other types read
			// SSLMode from the operation, then the connection, with Automatic as the default.
			if (session.GetStorageType() == StorageKind.FTP)
			{
				// Plain FTP skips all SSL mode handling.
				SetSslStartMode(3);
			}
			else
			{
				string sslMode = AttributeMatcher.Coalesce(session.GetProperty("SSLMode"), AttributeMatcher.Coalesce(session.GetConnectionProperty("SSLMode"), "Automatic"));
				// IMPLICIT replaces the configured port with 990.
				if (AttributeMatcher.EqualsIgnoreCase(sslMode, "IMPLICIT"))
					T(990);
				this.h(sslMode);
				ConnectionConfigurator.ApplySslSettings(this, session);
			}
			this.Config("MaskSensitive=true");
			ConnectionConfigurator.ApplySecurityOptions(this, session);
			ConnectionConfigurator.ApplyFirewall(this, session);
		}

		public void SetEventTarget(object behaviour)
		{
            this.eventTarget = (IFtpListener)behaviour;
			D(eventTarget);
        }
        public void RefreshListing()
        {
			this.o();
		}

		public override void OnReply(int i, string s)
		{
			// With a listener set, replies go only to it and are not logged.
			if (this.eventTarget != null)
			{
				eventTarget.OnIdentifier(i, s);
				return;
			}
            ConnectionConfigurator.WriteLog(logger, i, s);
		}
		public override void SendData(byte[] a, string b, string c, string d, bool[] e)
		{
			certificateHandler.ValidateCertificate(a, b, c, d, e);
		}

		public string GetModifiedAt(int a) { return null; }
        public string GetCreatedAt(int a) { return null; }

		/// <summary>
		/// The upload source is handed to SetDownloadStream and the download target to
		/// SetUploadStream; FtpStorage.UploadNode passes its content through SetDownloadTarget.
		/// Both cast the byte source to Stream, so a source that is not a Stream throws
		/// InvalidCastException.
		/// </summary>
		public void SetUploadSource(ByteSource2 a)
		{
			SetDownloadStream((Stream)a);
		}

        public void SetDownloadTarget(ByteSource2 a)
		{
			SetUploadStream((Stream)a);
		}
    }

    /// <summary>
    /// Holds one FtpConnection, created in the constructor and disposed in Release.
    /// </summary>
    internal sealed class FtpStorage : IDocumentEditor,IStorage 
    {
		private readonly FtpConnection connection;
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler notifier;

        internal FtpStorage(ConnectionSettings3 session, ResponseHandler notifier)
        {
            this.settings = session;
            this.notifier = notifier;
			this.connection = new FtpConnection(session);
        }

        public void OpenStream(RequestDescriptor parent)
        {
			ConnectionConfigurator.UploadFile(this.connection,notifier,parent);
        }

        public FilteredFileList ListChildren(RequestDescriptor parent)
		{
			return ListFiles(parent,false);
		}
		private FilteredFileList ListFiles(RequestDescriptor parent, bool suppresserror)
		{
			FilteredFileList result = ConnectionStringParser2.BuildFileFilter (this.settings);
			try
			{
				result = ConnectionConfigurator.ListRemoteFiles(this.connection,this.settings,notifier,parent.GetUri());
			}
			catch(Exception e)
			{
				// This is a non-short-circuit OR. With suppresserror false, a "directory not
				// found" error returns the empty filtered list built above. Any other error, and
				// every error when suppresserror is true, is rethrown as ProviderException.
				if (!AttributeMatcher.GetMessage(e).Contains("directory not found") | suppresserror) throw new ProviderException(e);
			}
			return result;
		}

		public void Close()
		{
            if (notifier != null)
            {
                notifier.Abort();
            }
			this.connection.Interrupt();
        }

        /// <summary>
        /// Tries the path as a file and then as a directory, logging each failure; true if either
        /// removal succeeded.
        /// </summary>
        public bool DeleteNode(RequestDescriptor file)
        {
			string fullPath = GetAbsolutePath(file);
			bool removedfile=false;
			try{
				this.connection.U(fullPath);
				removedfile = true;
			} catch (Exception e)
			{
                ConnectionStringParser2.LogException(settings.GetLogger(), e);
			}			
			bool removedFolder = false;
			try{
				this.connection.DeleteDirectory(fullPath);
				removedFolder = true;
			} catch (Exception e)
			{
				ConnectionStringParser2.LogException(settings.GetLogger(), e);
			}
			return removedfile || removedFolder;	
        }

		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
			throw new ProviderException("The 'COPY' operation is not supported for this storage.");
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
			throw new ProviderException("The 'MOVE' operation is not supported for this storage.");
		}
		public void UploadNode(RequestDescriptor file, ByteSource2 content)
		{
			try
			{
				string fullPath = file.GetUri ();
				// Parent folders are created first; a path with no slash has the root as parent.
				this.CreateDirectories(StringHelper.Substring(fullPath, 0, Math.Max(0, fullPath.LastIndexOf ("/"))));
                // The remote file is the descriptor URI with a leading slash added.
                this.connection.SetRemoteFile(GetAbsolutePath(file));
				this.connection.SetDownloadTarget(content);
				this.connection.Upload();
			}
			catch(Exception e) 
			{
                ConnectionStringParser2.LogException(settings.GetLogger(), e);
				throw new ProviderException(AttributeMatcher.GetMessage(e));
			}
		}
        public void Release()
        {
            if (notifier != null)
            {
				notifier.Finish();
			}

            this.connection.Dispose();
        }

        public static StorageKind[] GetSupportedTypes()
        {
            return new StorageKind[] { StorageKind.FTP, StorageKind.FTPS };
        }

		private string GetAbsolutePath(RequestDescriptor parent)
		{
			string path = parent.GetUri ();
			if (!AttributeMatcher.IsNullOrEmpty (path) && !path.StartsWith ("/"))
				path = "/" + path;
			return path;
		}

   
		/// <summary>
		/// Relative paths are joined to the connection's y() value with single slashes around it. A
		/// y() of home and a file a/b give /home/a/b, and an empty y() gives /a/b.
		/// </summary>
		private string ResolvePath(string file)
		{
			if (file.StartsWith("/"))
				return file;
			string rawroot = this.connection.y();
			rawroot = AttributeMatcher.IsNullOrEmpty(rawroot)?"/" : rawroot;
			rawroot = (rawroot.StartsWith("/") ? "" : "/") + rawroot + (rawroot.EndsWith("/") ? "" : "/");
			return rawroot + file;
		}
		/// <summary>
		/// Lists the parent of the resolved path and compares names case-insensitively. A path
		/// ending in a slash has an empty name, so it counts as existing once the listing of that
		/// folder returns. A ParseException means false. The finally sets the connection's remote
		/// path and file back from the values read before the check.
		/// </summary>
		private bool Exists(string file)
		{
			string initialDirectory = this.connection.y();
			string currentDir=this.connection.D();
			bool exists = false;
			try
			{	
				file = this.ResolvePath(file);
				int index = file.LastIndexOf ("/");
				RequestDescriptor fi = new RequestDescriptor(StorageKind.FTP, StringHelper.Substring(file, 0, index));
				this.connection.SetRemoteFile("");
				FilteredFileList flist = this.ListFiles(fi, true);
				string fn = StringHelper.Substring(file, index+1);
				if (AttributeMatcher.IsNullOrEmpty(fn))
				{
					exists=true;
				} else
				{
					foreach (RequestDescriptor f in flist)
					{
						if (AttributeMatcher.EqualsIgnoreCase(f.GetFileName(), fn))
						{
							exists = true;
							break;
						}
					}					
				}
			} catch(ParseException)
			{
				
			}
			finally
			{
				this.connection.SetRemotePath(!AttributeMatcher.IsNullOrEmpty(initialDirectory)?initialDirectory:"/");
				this.connection.SetRemoteFile(!AttributeMatcher.IsNullOrEmpty(currentDir)?currentDir:"");
			}
			return exists;
		}

		/// <summary>
		/// With /a existing, /a/b/c becomes /a/b/c/ and FindExistingParent returns /a. That leaves
		/// /b/c/, and Z is called for /a/b and then for /a/b/c. When the whole path already exists,
		/// nothing is created.
		/// </summary>
		private void CreateDirectories(string path)
		{
			path = this.ResolvePath(path);
			string ppath = (path.StartsWith("/") ? "" : "/")+path + (path.EndsWith("/") ? "" : "/");
			string ppath2 = this.FindExistingParent(ppath);
			if (!AttributeMatcher.IsNullOrEmpty(ppath2))
			{
				ppath = AttributeMatcher.Replace(ppath, ppath2, "");
				if (AttributeMatcher.IsNullOrEmpty(ppath))
					return;
			}			
			string[] dirs = AttributeMatcher.Split(ppath,true,"/");
			TextBuffer t=new TextBuffer(ppath2);
			foreach(string i in dirs)
			{
				String ppathx=t.Append("/").Append(i).ToString();
				connection.Z (ppathx);
			}
		}

		/// <summary>
		/// Tries the full path, then cuts at each earlier slash. /a/b/c/ tests /a/b/c/, /a/b/c,
		/// /a/b and /a, then "" checked as /. Returns "" when nothing matches, so creation starts
		/// at the root.
		/// </summary>
		private string FindExistingParent(string path)
		{
			int pathIndex = path.Length;
			int k;
			do{
				path = StringHelper.Substring (path,0,pathIndex);
				if (this.Exists(AttributeMatcher.IsNullOrEmpty(path)?"/":path))
					return path;
				k = path.LastIndexOf("/");
				pathIndex = k;
			} while (k != -1);
			return "";
		}
    }
	///<summary>Class used to upload a file to Google Cloud Storage through RESTful API</summary>
	internal sealed class GCloudUploadManager 
	{
		private readonly ConnectionSettings3 settings;
		public GCloudUploadManager(ConnectionSettings3 session)
        {
            this.settings = session;
        }
		/// <summary>
		/// ChunkSize -1 sends everything in one request. Otherwise each chunk is sent only after
		/// the next read, so the last chunk can state the total size. Empty data in chunked mode
		/// sends no chunk at all.
		/// </summary>
		public void UploadResumable(string bucket, string path, ByteSource2 data, PropertyDictionary attributes)
		{
			int upper=GetChunkSize();
			string loc = CreateUploadSession(bucket,path,attributes);
			if (upper == -1)
			{
                byte[] content = AttributeMatcher.T(data);
				UploadChunk(loc,content,"bytes 0-" + (content.Length-1)+"/"+content.Length);
				return ;
			}
			try
			{
				long offset = 0;
				byte[] content = new byte[upper];
				int bytesRead = data.D(content, 0, upper);
				while (bytesRead > 0)
				{
					if (bytesRead != upper)
					{
						ByteBuilder sb=new ByteBuilder();
						sb.AppendRange(content, 0, bytesRead);
						content = sb.ToArray();
					}
					string s1 = AttributeMatcher.DR(offset);
					offset = offset + bytesRead;
					string s2 = AttributeMatcher.DR(offset - 1);
					byte[] content2 = new byte[upper];
					bytesRead = data.D(content2,0, upper);
					String s3 = (bytesRead <= 0 ? AttributeMatcher.DR(offset) : "*");
					String contentRange = "bytes " + (s1 + "-" + s2 + "/" + s3);
					this.UploadChunk(loc,content,contentRange);
					content = content2;
				}
			}
            catch (IOException e)
			{
				ConnectionStringParser2.LogException(this.settings.GetLogger(), e);
				throw new ParseException("GCloudMultiChunkUploadManager", AttributeMatcher.GetMessage(e));
			}
		}

		private static readonly string[] allowedAttributes = new string[]{"contentType"};

		private int GetChunkSize()
		{
			// ChunkSize is in megabytes, default 8. A non-empty ChunkSizeB replaces the result
			// with a byte count, even when ChunkSize is -1.
			int chunk_size = AttributeMatcher.ParseInt(this.settings.GetProperty("ChunkSize"), AttributeMatcher.ParseInt(this.settings.GetConnectionProperty("ChunkSize"), 8));
            int upper;
			if (chunk_size == -1)//single transaction
			{
				upper = -1;
			} else
				upper = chunk_size * 1024 * 1024;
			if (!AttributeMatcher.IsNullOrEmpty(this.settings.GetProperty("ChunkSizeB")))
				upper = int.Parse(this.settings.GetProperty("ChunkSizeB"));
			return upper;
		}

		///<summary>performs the actual upload using the resumable URL
		///and content-range</summary>
		private void UploadChunk(string loc, byte[] content, string contentRange)
		{
			HttpRequest m = new HttpRequest(this.settings.GetProperties(), this.settings.GetLogger());
			m.SetUrl(loc);
			m.s("Bearer " + this.settings.GetProperty("token"));
			m.AddHeader("Content-Range", contentRange);
			m.SetContentType("application/octet-stream");
			HttpCall httpPut = new HttpCall(m);
			httpPut.T(content);
			try
			{
                httpPut.q();
			}
			catch(Exception e)
			{
				// In a resumable session, a non-final chunk is acknowledged with 308 Resume
				// Incomplete. That surfaces here as an exception and counts as success.
				if (AttributeMatcher.Ia(AttributeMatcher.GetMessage(e), "308 Resume Incomplete", true))
				{
					return;
				}
                throw new ProviderException(e);
			}
			finally
			{
				httpPut.o();
			}

		}

		/// <summary>
		/// Only names in allowedAttributes with a non-empty value are copied into the metadata. The
		/// location header of the reply is the upload URL used for every chunk.
		/// </summary>
		private string CreateUploadSession(string bucket, string path, PropertyDictionary attributes)
		{
			HttpRequest m = new HttpRequest(this.settings.GetProperties(), this.settings.GetLogger());
			m.s("Bearer " + this.settings.GetProperty("token"));
			m.SetUrl("https://storage.googleapis.com/upload/storage/v1/b/"
					+ (AttributeMatcher.DB(bucket) + ("/o?uploadType=resumable&name="+(AttributeMatcher.DB(path)))));
			m.SetContentType("application/json");
			HttpCall httpPost = new HttpCall(m);
			try
			{
				JsonBodyBuilder json = new JsonBodyBuilder();
				json.p(false);
                json.h("/json/temporaryHold", "false", JsonValueWriters<JsonConstants>.Boolean);
				json.h("/json/eventBasedHold", "false", JsonValueWriters<JsonConstants>.Boolean);//for now hardcoded values not specified
                IDataValueProvider itr = AttributeMatcher.fB(attributes);
                while (itr.HasValue())
                {
                    string key = (string)itr.GetValue();
                    if (AttributeMatcher.Iw(allowedAttributes, key, false))
                    {
                        string val = (string)attributes.Get(key);
                        if (AttributeMatcher.IsNullOrEmpty(val)==false)
							json.h("/json/" + key, val, JsonValueWriters<JsonConstants>.String);
                    }
                }
				httpPost.n(json.ToString());
				httpPost.Post();
				return httpPost.GetHeaders().Get("location").ToString();
			}
			finally
			{
				httpPost.o();
			}
		}
	}
}
