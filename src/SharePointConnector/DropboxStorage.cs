/*
 * Implements Dropbox storage operations over its HTTP API, plus an error-mapping decorator for any
 * storage editor. Each DropboxStorage request comes from DropboxRequests.CreateRequest, which adds
 * the bearer token and JSON error paths. When team resources are enabled, it also adds a path-root
 * header whose namespace id is fetched once and cached on the connection. Each DropboxStorage
 * operation keeps its HttpCall in one field, so Close and Release act on the most recent call.
 * ErrorHandlingStorage hands exceptions to ErrorMapper with the shared ResponseHandler and
 * rethrows whatever error that handler ends up holding.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class DropboxStorage : IDocumentEditor,IStorage 
    {
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler notifier;
        /// <summary>
        /// Replaced by each operation, so Close and Release act only on the latest call and skip it
        /// while it is null.
        /// </summary>
        private HttpCall call = null;
        internal DropboxStorage(ConnectionSettings3 session, ResponseHandler notifier)
        {
            this.settings = session;
            this.notifier = notifier;
        }

		/// <summary>
		/// CreateRequest with download=true has already set the download URL. Here the normalized,
		/// JSON-escaped path goes into Dropbox-API-Arg, and the notifier is handed to the call
		/// through f before L is called.
		/// </summary>
		public void OpenStream(RequestDescriptor parent)
		{
            HttpRequest m = DropboxRequests.CreateRequest(this.settings, true);
			m.AddHeader("Dropbox-API-Arg", "{\"path\": \"" + JsonEscaper.Escape(NormalizePath(parent.GetUri())) + "\"}");
            this.call = new HttpCall(m);
			this.call.f(notifier);
			this.call.L();
        }

        public FilteredFileList ListChildren(RequestDescriptor parent)
        {
            // A new FolderListing per call, since it keeps cursor state between pages.
            var method = new FolderListing();
            return method.ListFolder(settings, parent.GetUri());
        }

        public void Close()
        {
            if (notifier != null)
            {
                notifier.Abort();//turn off all actions on notifier or it will keep querying the url for new info.
            }

            if (call != null)
            {
                this.call.D();
            }
        }

        /// <summary>
        /// True only when the reply is non-empty, the status code is a success and the reply holds
        /// /json/metadata/id. Any exception is logged and gives false instead of propagating.
        /// </summary>
        public bool DeleteNode(RequestDescriptor file)
        {
			try
			{
				HttpRequest m = DropboxRequests.CreateRequest(this.settings, false);
				m.SetUrl("https://api.dropboxapi.com/2/files/delete_v2");
				this.call = new HttpCall(m);
				this.call.n("{\"path\": \"" + JsonEscaper.Escape(NormalizePath(file.GetUri())) + "\"}");
				HttpClient restAPI = new HttpClient();
				string resp = restAPI.h(this.call);
				if (!AttributeMatcher.IsNullOrEmpty(resp))
				{
                    JsonParser j = new JsonParser();
					j.L(true);
					j.SetText(resp);
					j.U();
					return ConnectionStringParser2.IsSuccessStatusCode(this.call.Z()) && j.a("/json/metadata/id");	
				}
			}
            catch (Exception e)
			{
                ConnectionStringParser2.LogException(settings.GetLogger(), e);
				return false;
			}
			return false;			
        }

		public void CopyNode(RequestDescriptor source, RequestDescriptor target)
		{
            HttpRequest m = DropboxRequests.CreateRequest(this.settings, false);
			m.SetUrl("https://api.dropboxapi.com/2/files/copy_v2");
			this.call = new HttpCall(m);
			// The target is a folder, and the source's file name is appended to it: target docs
			// and source a.txt give to_path /docs/a.txt after NormalizePath.
			this.call.n("{\"from_path\": \"" + NormalizePath(source.GetUri()) +
			         "\",\"to_path\": \"" + NormalizePath(target.GetUri() + "/" + source.GetFileName()) + "\"}");
			this.call.Post();
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
            HttpRequest m = DropboxRequests.CreateRequest(this.settings, false);
			m.SetUrl("https://api.dropboxapi.com/2/files/move_v2");
			this.call =new HttpCall(m);
			this.call.n("{\"from_path\": \"" + NormalizePath(source.GetUri()) +
			         "\",\"to_path\": \"" + NormalizePath(target.GetUri()+"/"+source.GetFileName()) + "\"}");
			this.call.Post();
		}
		public void UploadNode(RequestDescriptor file, ByteSource2 content)
		{
            // The fallback here is 5, while ConcurrentUploadSession falls back to 4 when it reads
            // the same properties again. With no ChunkSize set, this value only selects the
            // chunked path, and the chunks are then 4 MB.
            int chunkSize = AttributeMatcher.ParseInt(this.settings.GetProperty("ChunkSize"), AttributeMatcher.ParseInt(this.settings.GetConnectionProperty("ChunkSize"), 5));
            if (chunkSize == -1)//Multiple chunks upload are disabled
            {
                HttpRequest m = DropboxRequests.CreateRequest(this.settings, false);
                m.SetUrl("https://content.dropboxapi.com/2/files/upload");
                m.SetContentType("application/octet-stream");
                JsonBodyBuilder json = new JsonBodyBuilder();
                json.p(false);
                json.h("/json/path", NormalizePath(file.GetUri()), JsonValueWriters<JsonConstants>.String);
				json.h("/json/mode", "overwrite", JsonValueWriters<JsonConstants>.String);
                m.AddHeader("Dropbox-API-Arg", json.ToString());
                this.call =new HttpCall(m);
                // The whole content is read into one array by AttributeMatcher.T before posting.
                this.call.T(AttributeMatcher.T(content));
                this.call.Post();
            } else
            {
                var method = new ConcurrentUploadSession(settings);
                method.UploadInChunks(NormalizePath(file.GetUri()), content);
            }

        }
		
        public void Release()
        {
            if (notifier != null)
            {
                notifier.Finish();
            }

            if (this.call != null)
			{
                this.call.o();
			}
        }

        public static StorageKind[] GetSupportedTypes()
        {
            return new StorageKind[] { StorageKind.Dropbox};
        }


        /// <summary>
        /// Null and empty paths are returned as given. Otherwise Ie is called with the pattern \/+
        /// and the replacement "/". A missing leading slash is then added and one trailing slash
        /// removed, so "docs/" becomes "/docs".
        /// </summary>
        private string NormalizePath(string path)
        {
            if (!AttributeMatcher.IsNullOrEmpty(path))
            {
                path = AttributeMatcher.Ie(path, "\\/+", "/");
                if (!path.StartsWith("/"))
                    path = "/" + path;
                if (path.EndsWith("/"))
                    path = StringHelper.Substring(path, 0, path.Length - 1);
            }
            return path;
        }
	}

    /// <summary>
    /// Static request factory; the private constructor keeps it from being instantiated.
    /// </summary>
    internal sealed class DropboxRequests
    {
        private DropboxRequests()
        {
            
        }
		/// <summary>
		/// A null token fails before any network call; an empty token passes this check.
		/// Non-download requests get a JSON content type, which the upload paths then override with
		/// octet-stream.
		/// </summary>
		public static HttpRequest CreateRequest(ConnectionSettings3 session,bool download)
		{
			HttpRequest m =new HttpRequest(session.GetProperties(), session.GetLogger());
            string token = session.GetProperty("token");
            if (token == null)
                throw new ParseException("500","You must provide the OAuth access token. Refer to the help documentation to obtain the access token.");
			m.s("Bearer " + token);
			if (download)
			{
				// Download requests raise the limit passed to SetTimeoutMillis and use the fixed download
				// endpoint; the file path is then sent in Dropbox-API-Arg.
				m.SetTimeoutMillis(10000000);
				m.SetUrl("https://content.dropboxapi.com/2/files/download");
			} else
			{
				m.SetContentType("application/json");
			}
			// Tells the request where Dropbox puts the error tag and the error summary in a JSON
			// error body.
			ValueMap<string,string[]> errorpaths=new ValueMap<string,string[]>();
			errorpaths.MI("errorcodepath",new string[]{"/json/error/.tag","/json/error/path/.tag"});
            errorpaths.MI("errormessagepath", new string[] {"/json/error_summary"});								
			m.AddErrorPaths(errorpaths);
			// With IncludeTeamResources on, every request is rooted at the team namespace. The
			// first such request may make an extra account call to learn the id.
			if (AttributeMatcher.ToBoolean(session.GetProperty("IncludeTeamResources"), false))
            {
                m.AddHeader("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + GetTeamNamespaceId(session) + "\"}");
            }
            return m;
		}

        /// <summary>
        /// The id is cached on the connection object under TeamNamespaceID, so the account call is
        /// made once per connection. With no cached id and no token, the empty or null value is
        /// returned as is. A reply without root_namespace_id throws.
        /// </summary>
        public static string GetTeamNamespaceId(ConnectionSettings3 session)
        {
            ConnectionContext2 iconnection = (ConnectionContext2) session.GetContext().GetObject("connection");
            string namespc = (string)DataTypeConverter.dn(iconnection.HK(),"TeamNamespaceID");
            if (AttributeMatcher.IsNullOrEmpty(namespc) && !AttributeMatcher.IsNullOrEmpty(session.GetProperty("token")))
            {
                HttpRequest post = new HttpRequest(session.GetProperties(),session.GetLogger());
                post.SetUrl("https://api.dropboxapi.com/2/users/get_current_account");
                post.s("Bearer "+session.GetProperty("token"));
                post.SetContentType("");
                HttpClient restAPI = new HttpClient();
                string resp = restAPI.D(new HttpCall(post),"POST");
                JsonParser j = new JsonParser();
                j.L(true);
                j.SetText(resp);
                j.U();
                j.w("/json/root_info/root_namespace_id");
                namespc = AttributeMatcher.DecodeEscapes(j.p(), true);
                if (AttributeMatcher.IsNullOrEmpty(namespc))
                    throw new ParseException("500", "Unable to obtain team namespace id!");
                DataTypeConverter.J(iconnection.HK(), "TeamNamespaceID", namespc);
                
            }
            return namespc;
        }
	}

    /// <summary>
    /// Turns failures of the inner editor into mapped service exceptions. Release blocks later
    /// calls through EnsureOpen. Close only marks the wrapper closed, which HandleError uses when
    /// it drops interruptions.
    /// </summary>
    internal class ErrorHandlingStorage : IDocumentEditor, IStorage
    {
        private readonly IDocumentEditor inner;
        private readonly ConnectionSettings3 settings;
        private readonly ResponseHandler notifier;
        private bool released = false;
		private bool closed = false;

        public ErrorHandlingStorage(IDocumentEditor connector, ConnectionSettings3 session, ResponseHandler notifier)
        {
            this.inner = connector;
            this.settings = session;
            this.notifier = notifier;
        }

        public void OpenStream(RequestDescriptor parent)
        {           
            EnsureOpen();
            try
            {
                inner.OpenStream(parent);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
            // Runs after a normal return as well, so any error already stored on the notifier is
            // thrown here.
            ThrowPendingError();
        }

        public FilteredFileList ListChildren(RequestDescriptor parent)
        {
            EnsureOpen();
            try
            {
                return inner.ListChildren(parent);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
            // Reached only after an exception. If HandleError neither throws nor leaves an error
            // on the notifier, the caller gets an empty list.
            ThrowPendingError();
            return ConnectionStringParser2.CreateEmptyFilter();
        }

        public void Close()
        {
            closed = true;
			inner.Close();
        }

        public bool DeleteNode(RequestDescriptor file)
        {
            EnsureOpen();
            try
            {
                return inner.DeleteNode(file);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
            ThrowPendingError();
            // Same rule as ListChildren: an exception that leaves no pending error yields false.
            return false;
        }

        public void CopyNode(RequestDescriptor source, RequestDescriptor target)
        {
            EnsureOpen();
            try
            {
                inner.CopyNode(source,target);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
            ThrowPendingError();
		}
		public void MoveNode(RequestDescriptor source, RequestDescriptor target)
		{
            EnsureOpen();
            try
            {
                inner.MoveNode(source,target);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
            ThrowPendingError();
		}
		public void UploadNode(RequestDescriptor file, ByteSource2 content)
		{
			// Runs without EnsureOpen, so it still reaches the inner editor after Release.
			try
            {
                inner.UploadNode(file,content);
			}
			catch (Exception e)
			{
				HandleError(e);
			}
            ThrowPendingError();
		}
        public void Release()
        {
            released = true;
			inner.Release();		
        }

        private void EnsureOpen()
		{
			if (released)
            {
                throw new System.Exception("Source is closed.");
            }
        }

        /// <summary>
        /// The error is cleared before throwing, so the next call does not raise the same failure
        /// again.
        /// </summary>
        private void ThrowPendingError()
        {
            if (this.notifier.LastError != null)
            {
                Exception e = this.notifier.LastError;
                ClearError();
                throw ErrorMapper.ToServiceException(e);
            }
        }
        private void HandleError(Exception e)
        {
            // Interruptions after Release or Close are dropped. Otherwise the old error is cleared
            // first, so ErrorMapper starts from an empty slot.
            if ((released || closed) && ErrorMapper.IsInterrupted(e)) return;

            ClearError();
            ErrorMapper.HandleException(e, settings, notifier);
        }
        private void ClearError()
        {
            if (this.notifier != null)
                this.notifier.LastError = null;
        }

    }
}
