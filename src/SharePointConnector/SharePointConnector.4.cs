/*
 * Provides a SharePoint folder session, request descriptors, error mapping, HTTP response handling
 * and the factory and settings objects that build and configure storage connections.
 * ConnectionSettings3 merges parent and override properties into a child context and parses the
 * URI into a storage kind, a remote path and named path parts. ConnectionFactory uses that kind to
 * wrap one provider in a stack of storage decorators, and it shares a single ResponseHandler with
 * them. The handler routes response bytes either to a binary stream or through a charset decoder
 * to a listener, and it keeps the content type and the first text for ErrorMapper. ErrorMapper
 * turns failures into HttpStatusException, ParseException or ProviderException, and
 * ConnectionSettings3 uses it for URI parse errors.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace SharePointConnector
{
	/// <summary>
	/// Adapts the SharePoint document client to the directory-transfer, firewall, proxy, option and
	/// SSL interfaces. Folder operations resolve remoteDirectory into a library name plus a
	/// sub-path, then drive the base client through option strings. Firewall, proxy and certificate
	/// settings go straight to the inherited request object.
	/// </summary>
	sealed class RemoteFolderSession : SharePointDocumentClient, ConnectionConfigurator.IDirectoryTransfer, ConnectionConfigurator.IFirewallSettings, ConnectionConfigurator.IProxySettings, ConnectionConfigurator.IOptionSink, ConnectionConfigurator.ISslSettings
	{
		private readonly string sslServerCert;

		private readonly EvdeFen.Sql.ILogger logger;

		private readonly ConnectionSettings3 settings;

		private readonly ItemList<string> sensitiveParams;

		/// <summary>
		/// Holds a "library/sub/path" value given by SetRemoteDirectory, and SplitLibraryPath
		/// overwrites it. A second operation without a fresh SetRemoteDirectory call reads the
		/// already-stripped value, so "Docs/a/b" would next be read as library "a". It must be
		/// non-null before any folder operation, because SplitLibraryPath calls StartsWith on it.
		/// </summary>
		private string remoteDirectory;

		private string remoteFileName;

		private IBlobWriter sink;

		private string libraryName;

		/// <summary>
		/// The base client is built with no context. The context and a new request object are
		/// attached here, before any interface method uses the request field.
		/// </summary>
		public RemoteFolderSession(ConnectionSettings3 settings) : base((object) null)
		{
			SetContext(settings.GetContext());
			SetHttpRequest(CreateRequest());
			this.settings = settings;
			this.sensitiveParams = ConnectionConfigurator.GetSensitiveUrlParams(this.settings);
			this.sslServerCert = AttributeMatcher.Coalesce(settings.GetProperty("SSLServerCert"), settings.GetProperty("SSLCert"));
			this.logger = settings.GetLogger();
		}

		/// <summary>
		/// Only an IBlobWriter is accepted. Any other target is ignored and leaves the current sink
		/// in place.
		/// </summary>
		public void SetEventTarget(object target)
		{
			if (target is IBlobWriter)
			{
				this.sink = (IBlobWriter) target;
				base.SetSink(this.sink);
			}
		}

		/// <summary>
		/// Lists a folder without stripping the library, so remoteDirectory keeps the library
		/// prefix. It selects the library, fetches the response and then sets Subfolder back to
		/// empty, so later calls on this client start from the library root. The count and
		/// per-index getters below read the values that this call loaded.
		/// </summary>
		public void RefreshListing()
		{
			SplitLibraryPath(this, false);
			// Subfolder is set only for a nested path. For example, "/Docs" becomes "Docs" and
			// gets no Subfolder, while "/Docs/a" becomes "Docs/a" and sets "Subfolder=Docs/a".
			if (this.remoteDirectory.Length > 1 && this.remoteDirectory.Contains("/"))
			{
				((SharePointOnlineConnection) this).GetOptionValue("Subfolder=" + this.remoteDirectory);
			}
			GetOptionValue(libraryName);
			GetResponseBody();
			((SharePointOnlineConnection) this).GetOptionValue("Subfolder=");
		}

		public int GetListingCount()
		{
			// int.Parse throws FormatException if the option value is not a plain integer.
			return int.Parse(((SharePointOnlineConnection) this).GetOptionValue("DocumentCount"));
		}

		public bool IsDirectoryAt(int index)
		{
			return bool.Parse(((SharePointOnlineConnection) this).GetOptionValue("DocumentIsFolder[" + index + "]"));
		}

		public string GetNameAt(int index)
		{
			return ((SharePointOnlineConnection) this).GetOptionValue("DocumentFileName[" + index + "]");
		}

		public string GetModifiedAt(int index)
		{
			// The stored timestamp is returned with " GMT" appended, so callers parse it as UTC.
			return ((SharePointOnlineConnection) this).GetOptionValue("DocumentModified[" + index + "]") + " GMT";
		}

		public string GetCreatedAt(int index)
		{
			return ((SharePointOnlineConnection) this).GetOptionValue("DocumentCreated[" + index + "]") + " GMT";
		}

		public void SetRemoteDirectory(string directory)
		{
			this.remoteDirectory = directory;
		}

		public void SetRemoteFileName(string fileName)
		{
			remoteFileName = fileName;
		}

		/// <summary>
		/// With the library stripped, the path passed on is relative to the library. For example,
		/// "/Docs/a" with file "x.csv" selects library "Docs" and passes "a/x.csv", while "/Docs"
		/// alone passes "x.csv".
		/// </summary>
		public void CommitUpload()
		{
			SplitLibraryPath(this, true);
			GetOptionValue(libraryName);
			DownloadFile(AttributeMatcher.IsNullOrEmpty(remoteDirectory) ? remoteFileName : remoteDirectory + "/" + remoteFileName);
		}

		public void ResetTransfer()
		{
			SplitLibraryPath(this, true);
			GetOptionValue(libraryName);
			SetDomain(AttributeMatcher.IsNullOrEmpty(remoteDirectory) ? remoteFileName : remoteDirectory + "/" + remoteFileName);
		}

		/// <summary>
		/// Resolves the path in the same way as CommitUpload, but it uses the fileName argument
		/// instead of the remoteFileName field.
		/// </summary>
		public void ExportFile(string fileName)
		{
			SplitLibraryPath(this, true);
			GetOptionValue(libraryName);
			DeleteDocument(AttributeMatcher.IsNullOrEmpty(remoteDirectory) ? fileName : remoteDirectory + "/" + fileName);
		}

		public void SetUploadSource(ByteSource2 source)
		{
			SetResponseStream(source);
		}

		public void SetDownloadTarget(ByteSource2 target)
		{
			SetRequestStream(target);
		}

		/// <summary>
		/// Splits the session path at its first '/' after removing one leading '/'. The library is
		/// always recomputed from the path, so the value read from libraryName at the start is
		/// never kept. Traces: "/Lib" with strip gives library "Lib" and path "". "Lib/a/b" with
		/// strip gives library "Lib" and path "a/b". "Lib/a/b" without strip gives library "Lib"
		/// and leaves the path "Lib/a/b".
		/// </summary>
		private static void SplitLibraryPath(RemoteFolderSession session, bool stripLibrary)
		{
			string path = session.remoteDirectory;
			string library = session.libraryName;
			if (path.StartsWith("/"))
			{
				path = StringHelper.Substring(path, 1);
			}
			library = path;
			if (path.Contains("/"))
			{
				int index = path.IndexOf("/");
				if (index != -1)
				{
					library = StringHelper.Substring(path, 0, index);
				}
				if (stripLibrary)
				{
					path = StringHelper.Substring(path, index + 1);
				}
			}
			else if (stripLibrary)
			{
				path = "";
			}
			session.remoteDirectory = path;
			session.libraryName = library;
		}

		public void ClearFirewall()
		{
		}

		public void SetFirewallHost(string host)
		{
			request.SetFirewallHost(host);
		}

		public void SetFirewallPort(int port)
		{
			request.SetFirewallPort(port);
		}

		public void SetFirewallUser(string user)
		{
			request.SetFirewallUser(user);
		}

		public void SetFirewallPassword(string password)
		{
			request.SetFirewallPassword(password);
		}

		/// <summary>
		/// Maps 0 to "none", 1 to "tunnel", 2 to "socks4" and 3 to "socks5". Any other number also
		/// selects "none".
		/// </summary>
		public void SetFirewallType(int type)
		{
			if (type == 0)
			{
				request.SetFirewallType("none");
				return;
			}
			else if (1 == type)
			{
				request.SetFirewallType("tunnel");
				return;
			}
			else if (2 == type)
			{
				request.SetFirewallType("socks4");
				return;
			}
			else if (3 == type)
			{
				request.SetFirewallType("socks5");
				return;
			}
			request.SetFirewallType("none");
		}

		public void SetClientCertificate(int storeType, string store, string password, string subject)
		{
			request.SetClientCertType(storeType);
			request.SetClientCert(store);
			request.SetClientCertPassword(password);
			request.SetClientCertSubject(subject);
		}

		public void LoadServerCertificate(string certificate)
		{
			request.SetServerCert(certificate);
		}

		/// <summary>
		/// The raw bytes are Base64-encoded, so both overloads hand the request a string.
		/// </summary>
		public void LoadServerCertificate(byte[] certificate)
		{
			request.SetServerCert(Convert.ToBase64String(certificate));
		}

		public void ImportCertificate(int type, string data, string password, string subject)
		{
			request.SetServerCert(data);
		}

		public void SetProxyServer(string server, int port)
		{
			request.SetProxyServer(server);
			request.SetProxyPort(port);
		}

		public void SetProxyType(string type)
		{
			request.SetProxyType(type);
		}

		public void SetProxyUser(string user)
		{
			request.SetProxyUser(user);
		}

		public void SetProxyPassword(string password)
		{
			request.xf(password);
		}

		/// <summary>
		/// Maps 0 to "auto", 1 to "always", 2 to "never" and 3 to "tunnel". Unlike SetFirewallType,
		/// any other number leaves the current proxy SSL setting unchanged.
		/// </summary>
		public void SetProxySslType(int type)
		{
			if (type == 0)
			{
				request.SetProxySslType("auto");
				return;
			}
			else if (1 == type)
			{
				request.SetProxySslType("always");
				return;
			}
			else if (2 == type)
			{
				request.SetProxySslType("never");
				return;
			}
			else if (3 == type)
			{
				request.SetProxySslType("tunnel");
			}
		}

		public void SetProxyAutoDetect(bool autoDetect)
		{
			// The request takes the flag as the text "true" or "false".
			request.SetProxyAutoDetect(autoDetect ? "true" : "false");
		}

		/// <summary>
		/// Passes the option string to the client and returns its value. A ParseException is
		/// rethrown as ConnectionCloseException, with the original kept as the inner exception.
		/// </summary>
		public string AddOption(string option)
		{
			try
			{
				return ((SharePointOnlineConnection) this).GetOptionValue(option);
			}
			catch (ParseException ex)
			{
				throw new ConnectionCloseException(ex.J(), ex);
			}
		}
	}

	partial class RequestDescriptor : System.ICloneable
	{
		private readonly StorageKind storageKind;

		private string uri;

		private readonly string fileName;

		private readonly long contentLength;

		private readonly long cacheTime;

		private CacheMode cacheMode;

		private readonly bool isLocal;

		private readonly PropertyDictionary headers = new PropertyDictionary();

		/// <summary>
		/// This overload and the others below chain to the full constructor. They pass -1 for the
		/// content length and the cache time when those are not given. CacheMode.Default is neither
		/// Enabled nor Disabled, so both IsCaching checks return false for it.
		/// </summary>
		public RequestDescriptor(StorageKind kind, string uri) : this(kind, uri, null, CacheMode.Default, -1L, -1L, null)
		{
		}

		/// <summary>
		/// The bool maps true to CacheMode.Enabled and false to CacheMode.Disabled. The other bool
		/// overloads use the same mapping.
		/// </summary>
		public RequestDescriptor(StorageKind kind, string uri, bool caching, PropertyDictionary headers) : this(kind, uri, null, caching ? CacheMode.Enabled : CacheMode.Disabled, -1L, -1L, headers)
		{
		}

		public RequestDescriptor(StorageKind kind, string uri, string fileName, CacheMode mode) : this(kind, uri, fileName, mode, -1L, -1L, null)
		{
		}

		public RequestDescriptor(StorageKind kind, string uri, string fileName, bool caching) : this(kind, uri, fileName, caching ? CacheMode.Enabled : CacheMode.Disabled, -1L, -1L, null)
		{
		}

		public RequestDescriptor(StorageKind kind, string uri, string fileName, bool caching, long contentLength) : this(kind, uri, fileName, caching ? CacheMode.Enabled : CacheMode.Disabled, contentLength, -1L, null)
		{
		}

		public RequestDescriptor(StorageKind kind, string uri, string fileName, bool caching, long contentLength, long cacheTime) : this(kind, uri, fileName, caching ? CacheMode.Enabled : CacheMode.Disabled, contentLength, cacheTime, null)
		{
		}

		public RequestDescriptor(StorageKind kind, string uri, string fileName, CacheMode mode, long contentLength, long cacheTime, PropertyDictionary headers)
		{
			this.storageKind = kind;
			this.uri = uri;
			// isLocal must be set before GetSeparator runs below, because it chooses the separator
			// for deriving the file name.
			isLocal = kind == StorageKind.FILE;
			if (AttributeMatcher.IsNullOrEmpty(fileName))
			{
				// With no file name given, the uri is split on the separator and the last piece
				// becomes the name. An empty split gives "".
				string[] parts = AttributeMatcher.h(uri, true, GetSeparator(), true);
				this.fileName = parts.Length == 0 ? "" : parts[parts.Length - 1];
			}
			else
			{
				this.fileName = fileName;
			}
			cacheMode = mode;
			this.contentLength = contentLength;
			this.cacheTime = cacheTime;
			// Supplied headers go through SetHeader, so they get the same name handling as headers
			// added later.
			if (headers != null)
			{
				IDataValueProvider names = AttributeMatcher.fB(headers);
				while (names.HasValue())
				{
					string name = (string) names.GetValue();
					string value = (string) headers.Get(name);
					SetHeader(name, value);
				}
			}
		}

		public string GetFileName()
		{
			return fileName;
		}

		public string GetUri()
		{
			return uri;
		}

		/// <summary>
		/// A FILE descriptor splits on the platform separator from LocalFile, and every other kind
		/// splits on "/".
		/// </summary>
		private string GetSeparator()
		{
			if (!isLocal)
			{
				return "/";
			}
			return LocalFile.Separator();
		}

		public long GetContentLength()
		{
			return contentLength;
		}

		public long GetCacheTime()
		{
			return cacheTime;
		}

		public void SetHeader(string name, string value)
		{
			SetHeaderCased(name, value, true);
		}

		public void SetHeaderCased(string name, string value, bool lowerCase)
		{
			headers.J(lowerCase ? AttributeMatcher.DA(name) : name, value);
		}

		/// <summary>
		/// The lookup key is lower-cased with ToLower. Only entries stored under a lower-case name
		/// can be found here, which matters for names added with SetHeaderCased and lowerCase
		/// false.
		/// </summary>
		public string GetHeader(string name)
		{
			return (string) headers.Get(name.ToLower());
		}

		public PropertyDictionary GetHeaders()
		{
			return headers;
		}

		public bool IsCachingEnabled()
		{
			return cacheMode == CacheMode.Enabled;
		}

		public bool IsCachingDisabled()
		{
			return cacheMode == CacheMode.Disabled;
		}

		public void SetMode(CacheMode mode)
		{
			cacheMode = mode;
		}

		public void SetUri(string uri)
		{
			this.uri = uri;
		}

		public StorageKind GetStorageType()
		{
			return storageKind;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone and the original share one headers dictionary,
		/// and SetHeader on either changes both. The uri and the cache mode can be changed
		/// separately.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Two descriptors are equal when uri, file name and cache mode match. Storage kind,
		/// length, cache time and headers are not compared.
		/// </summary>
		public override bool Equals(object other)
		{
			RequestDescriptor descriptor = other as RequestDescriptor;
			if (descriptor == null)
			{
				return false;
			}
			return this.GetUri().Equals(descriptor.GetUri()) && GetFileName().Equals(descriptor.GetFileName()) && cacheMode == descriptor.cacheMode;
		}
	}

	/// <summary>
	/// Turns low-level failures into the exception types the connector throws, using the error body
	/// and content type captured by ResponseHandler where it can.
	/// </summary>
	sealed class ErrorMapper
	{
		/// <summary>
		/// Never returns normally. An HttpStatusException, given or produced by enrichment, is
		/// thrown as it is, and everything else goes through ThrowMapped, which always throws.
		/// </summary>
		internal static void HandleException(Exception error, ConnectionSettings3 settings, ResponseHandler handler)
		{
			if (!(error is HttpStatusException))
			{
				error = EnrichException(error, settings.GetProperties(), handler.GetContentType(), handler.GetTextBuffer().ToArray());
			}
			if (error is HttpStatusException)
			{
				throw (HttpStatusException) error;
			}
			ThrowMapped(error);
		}

		/// <summary>
		/// Builds error details with no properties or content type and asks them for the status
		/// code's exception. Any failure returns null, and ResponseHandler.OnNamedIndex records an
		/// error only when this result is not null.
		/// </summary>
		internal static HttpStatusException CreateErrorForCode(int statusCode)
		{
			try
			{
				return CreateErrorDetails(null, null).L(statusCode);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Tries to build a richer error from the response body. A status exception parsed from the
		/// body is returned when it has a message. Without a message, it is wrapped with the
		/// details' code and message. Otherwise a ParseException carries the detail text.
		/// </summary>
		private static Exception EnrichException(Exception error, JsonNodeBuilder properties, string contentType, byte[] body)
		{
			try
			{
				string message = AttributeMatcher.GetMessage(error);
				ErrorDetails details = CreateErrorDetails(properties, contentType);
				HttpStatusException statusError = details.D(body);
				string detailMessage = AttributeMatcher.Coalesce(details.D(), "");
				string code = details.C();
				if (statusError != null)
				{
					if (!AttributeMatcher.IsNullOrEmpty(AttributeMatcher.GetMessage(statusError)))
					{
						return statusError;
					}
					HttpStatusException wrapped = new HttpStatusException(code, detailMessage);
					wrapped.J(statusError);
					return wrapped;
				}
				else if (!AttributeMatcher.IsNullOrEmpty(detailMessage) && !AttributeMatcher.Ia(message, detailMessage, true))
				{
					// Avoids repeating text. If Ia matches the detail against the message, the
					// detail is used alone, otherwise the result is the message, a space and then
					// the detail. An empty message gives the detail alone.
					string combined = AttributeMatcher.Ia(detailMessage, message, true) ? detailMessage : (AttributeMatcher.IsNullOrEmpty(message) ? "" : message + " ") + detailMessage;
					return new ParseException(code, combined);
				}
			}
			catch (Exception)
			{
			}
			return error;
		}

		/// <summary>
		/// Reports the error first, passing the two listed messages to ErrorReporter. It then
		/// throws the mapped HTTP status error if there is one, a fresh ParseException keeping the
		/// code, message and original, or a ProviderException wrapping anything else.
		/// </summary>
		private static void ThrowMapped(Exception error)
		{
			string[] ignoredMessages = new string[]{"Cannot conclude ssl handshake", "Socket is closed"};
			ErrorReporter.G(error, null, 500, "ERROR", true, ignoredMessages);
			HttpStatusException statusError = MapHttpStatusError(error);
			if (statusError != null)
			{
				throw statusError;
			}
			if (error is ParseException)
			{
				ParseException parseError = (ParseException) error;
				throw new ParseException(parseError.G(), parseError.Message, parseError);
			}
			throw new ProviderException(error);
		}

		/// <summary>
		/// Only the message texts for 429, 502, 503, 504 and 524 become HttpStatusException with
		/// that code. Any other message returns null, so the caller falls through to its generic
		/// handling.
		/// </summary>
		private static HttpStatusException MapHttpStatusError(Exception error)
		{
			string message = AttributeMatcher.GetMessage(error);
			if (AttributeMatcher.Ia(message, "HTTP protocol error. 429", true))
			{
				return new HttpStatusException("429", message);
			}
			if (AttributeMatcher.Ia(message, "HTTP protocol error. 502", true))
			{
				return new HttpStatusException("502", message);
			}
			if (AttributeMatcher.Ia(message, "HTTP protocol error. 503", true))
			{
				return new HttpStatusException("503", message);
			}
			if (AttributeMatcher.Ia(message, "HTTP protocol error. 504", true))
			{
				return new HttpStatusException("504", message);
			}
			if (AttributeMatcher.Ia(message, "HTTP protocol error. 524", true))
			{
				return new HttpStatusException("524", message);
			}
			return null;
		}

		/// <summary>
		/// Uses a fresh HttpRequest only to carry the error paths from the connection properties. A
		/// null content type becomes "".
		/// </summary>
		private static ErrorDetails CreateErrorDetails(JsonNodeBuilder properties, string contentType)
		{
			HttpRequest request = new HttpRequest();
			if (properties != null)
			{
				request.AddErrorPaths(properties);
			}
			return new ErrorDetails(AttributeMatcher.Coalesce(contentType, ""), request);
		}

		/// <summary>
		/// Checks the message, after AttributeMatcher.DN, for "interrupted" or "aborted".
		/// </summary>
		internal static bool IsInterrupted(Exception error)
		{
			string message = AttributeMatcher.DN(AttributeMatcher.GetMessage(error));
			return message.Contains("interrupted") || message.Contains("aborted");
		}

		/// <summary>
		/// Unlike ThrowMapped, this returns instead of throwing, and it reports nothing. A
		/// ParseException passes through unchanged, a known HTTP status message gets its code, and
		/// everything else becomes code "500" with the original message.
		/// </summary>
		internal static ParseException ToServiceException(Exception error)
		{
			if (error is ParseException)
			{
				return (ParseException) error;
			}
			HttpStatusException statusError = MapHttpStatusError(error);
			if (statusError != null)
			{
				return statusError;
			}
			return new ParseException("500", AttributeMatcher.GetMessage(error));
		}
	}

	partial class ResponseHandler : EventSinkBase, TextParserBase
	{
		private readonly IStreamListener listener;

		private IBinaryStream outputStream;

		private readonly ICancellationToken cancellation;

		private IDocumentEditor inputSource;

		private readonly EvdeFen.Sql.ILogger logger;

		private readonly int verbosity;

		/// <summary>
		/// Counts the bytes already written to the verbosity-3 buffer log. LogBuffer stops logging
		/// once this reaches 2097152.
		/// </summary>
		private int loggedBytes;

		private string logFile;

		private readonly ItemList<string> sensitiveParams;

		/// <summary>
		/// Counts 401 responses so that OnNamedIndex can tell authentication challenges from the
		/// final reply.
		/// </summary>
		private int authAttempts;

		private readonly AuthScheme authScheme;

		private CompressionCodec chunkWriter;

		private bool buffering;

		private readonly string charset;

		private readonly bool overrideCharset;

		private string sslServerCert;

		private StreamingDecoder decoder;

		private string contentType;

		private long totalBytes;

		/// <summary>
		/// Holds the last stream position reported by WriteData. FlushBytes adds it to totalBytes
		/// and then clears it.
		/// </summary>
		private long pendingBytes;

		/// <summary>
		/// Set to false while a Digest, NTLM or Negotiate challenge response is being received, so
		/// WriteData, WriteChars and OnSectionDetail ignore that body.
		/// </summary>
		private bool acceptData = true;

		private readonly ConnectionSettings3 settings;

		/// <summary>
		/// Keeps the first text of the decoded response for ErrorMapper.HandleException, which
		/// reads it as the error body.
		/// </summary>
		private readonly ByteBuilder textBuffer = new ByteBuilder();

		protected internal bool IsClosed;

		public Exception LastError;

		private bool finishOnComplete = true;

		/// <summary>
		/// The output stream is taken from the settings only here.
		/// ConnectionSettings3.SetActiveStream must therefore be called before the handler is
		/// built, or SetOutputStream must be used later.
		/// </summary>
		public ResponseHandler(ConnectionSettings3 settings)
		{
			this.settings = settings;
			verbosity = AttributeMatcher.ParseInt(settings.GetProperty("Verbosity"), 0);
			outputStream = settings.GetActiveStream();
			charset = settings.GetCharset();
			overrideCharset = settings.IsOverrideCharset();
			sensitiveParams = ConnectionConfigurator.GetSensitiveUrlParams(settings);
			authScheme = ParseAuthScheme(settings.GetProperty(""));
			// A ParseException while reading the SSL certificate or log-file properties leaves
			// both as "".
			try
			{
				sslServerCert = AttributeMatcher.Coalesce(settings.GetProperty("SSLServerCert"), settings.GetProperty("SSLCert"));
				logFile = settings.GetProperty("Logfile");
			}
			catch (ParseException)
			{
				sslServerCert = "";
				logFile = "";
			}
			this.listener = settings.GetOutput();
			logger = settings.GetLogger();
			cancellation = settings.GetCancellation();
		}

		public virtual void Finish()
		{
			CloseStreams(false);
		}

		public virtual void Abort()
		{
			CloseStreams(true);
		}

		/// <summary>
		/// Does nothing when a binary output stream is set, because that stream's owner closes it.
		/// IsClosed is set before the decoder flush and the listener end, so repeated Finish or
		/// Abort calls are no-ops. Errors from either step are swallowed, so closing always
		/// finishes.
		/// </summary>
		private void CloseStreams(bool abort)
		{
			if (!IsClosed && outputStream == null)
			{
				IsClosed = true;
				try
				{
					if (decoder != null)
					{
						decoder.Flush(abort);
					}
				}
				catch (Exception)
				{
				}
				try
				{
					if (listener != null)
					{
						listener.End();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public override void OnIndexDetail(int index, string name, string value)
		{
			FlushBytes();
		}

		public override void OnChunkDetail(int section, string name, string value, long position, int length, byte[] data, bool[] handled)
		{
			// Passes the whole data array, from offset 0, as the slice to write.
			WriteData(section, position, length, data, 0, data.Length);
		}

		/// <summary>
		/// Only section 1 payload is written, and only while data is accepted, the handler is open
		/// and no error has been recorded. A cancelled token closes the input source that
		/// ConnectionFactory.BuildStorage attached. A binary output stream takes priority over the
		/// listener, and the listener path either buffers through the compression codec or decodes.
		/// </summary>
		public virtual void WriteData(int section, long position, int length, byte[] data, int offset, int count)
		{
			if (acceptData && !IsClosed)
			{
				if (cancellation != null && cancellation.y())
				{
					inputSource.Close();
					return;
				}
				if (section == 1)
				{
					LogBuffer(data, offset, count);
					if (LastError == null)
					{
						if (outputStream != null)
						{
							pendingBytes = position;
							WriteToStream(data, offset, count);
							return;
						}
						else if (listener != null)
						{
							pendingBytes = position;
							if (buffering)
							{
								WriteChunked(data, offset, count);
								return;
							}
							Decode(data, offset, count);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each section boundary adds the pending bytes into the running total. The end of section
		/// 1 finishes the handler unless SetRetryOnComplete(false) was called or a challenge body
		/// is being skipped.
		/// </summary>
		public override void OnSectionDetail(int section, string name, string value)
		{
			FlushBytes();
			if (acceptData && finishOnComplete && section == 1)
			{
				Finish();
			}
		}

		/// <summary>
		/// For 401, Digest accepts data from the second challenge and NTLM or Negotiate from the
		/// third. For example, with NTLM the first two 401 bodies are dropped and the third is
		/// accepted. Any other scheme accepts at once. Other codes record a mapped status error
		/// when CreateErrorForCode returns one.
		/// </summary>
		public override void OnNamedIndex(string name, int statusCode, string description)
		{
			if (statusCode == 401)
			{
				authAttempts++;
				if (authScheme == AuthScheme.DIGEST)
				{
					acceptData = authAttempts > 1;
					return;
				}
				else if (authScheme == AuthScheme.NTLM || authScheme == AuthScheme.NEGOTIATE)
				{
					acceptData = authAttempts > 2;
					return;
				}
				acceptData = true;
			}
			else
			{
				HttpStatusException statusError = ErrorMapper.CreateErrorForCode(statusCode);
				if (statusError != null)
				{
					LastError = statusError;
				}
				acceptData = true;
			}
		}

		public override void OnPair(string name, string value)
		{
			try
			{
				// When OverrideCharset is on, Content-Type is skipped entirely, so contentType
				// stays null and the configured charset is used.
				if (AttributeMatcher.EqualsIgnoreCase(name, "Content-Type") && !overrideCharset)
				{
					contentType = value;
					// The charset value starts after "charset=" and ends at the first ';' or space
					// after it, whichever comes first. Without either, it runs to the end and is
					// trimmed, so "text/html; charset=utf-8" gives "utf-8".
					int start = value.IndexOf("charset=");
					if (start >= 0)
					{
						start += 8;
						int semicolon = value.IndexOf(';', start);
						int space = value.IndexOf(' ', start);
						string encoding;
						if (semicolon > 0 && (space < 0 || semicolon < space))
						{
							encoding = StringHelper.Substring(value, start, semicolon);
						}
						else if (space > 0)
						{
							encoding = StringHelper.Substring(value, start, space);
						}
						else
						{
							encoding = StringHelper.Substring(value, start).Trim();
						}
						decoder = new StreamingDecoder(encoding, this);
					}
				}
			}
			catch (Exception)
			{
				// An unusable charset leaves no decoder. Decode then picks one from a byte-order
				// mark or the default charset on the first data.
				decoder = null;
			}
		}

		/// <summary>
		/// A certificate already accepted stays accepted. Otherwise it is checked against the
		/// configured SSLServerCert or SSLCert value, and a ParseException from that check leaves
		/// it rejected.
		/// </summary>
		public override void WriteBytes(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			if (!accept[0])
			{
				try
				{
					accept[0] = CertificateValidator.ValidateTrustedCertificate(sslServerCert, logger, certificate, false);
				}
				catch (ParseException)
				{
				}
			}
		}

		public override void OnIdentifier(int level, string message)
		{
			ConnectionConfigurator.WriteLog(logger, level, message);
		}

		public override void WriteBlobIndex(int level, string type, string message)
		{
			ConnectionConfigurator.WriteSanitizedLog(settings, sensitiveParams, logger, level, type, message);
		}

		/// <summary>
		/// Receives decoded text, since each StreamingDecoder is built with this handler. The text
		/// goes to the listener and is also kept for error reporting.
		/// </summary>
		public void WriteChars(char[] chars, int offset, int count)
		{
			if (acceptData && !IsClosed)
			{
				listener.Write(chars, offset, count);
				CaptureText(chars);
			}
		}

		/// <summary>
		/// The length is checked before appending, so the buffer can grow past 1024 bytes by the
		/// size of the last batch. Later text is not kept.
		/// </summary>
		public void CaptureText(char[] chars)
		{
			if (textBuffer.GetLength() < 1024)
			{
				try
				{
					byte[] bytes = AttributeMatcher.fA(new System.String(chars));
					textBuffer.AppendRange(bytes, 0, bytes.Length);
				}
				catch (ParseException)
				{
				}
			}
		}

		public override void OnRawData(byte[] data)
		{
			Decode(data, 0, data.Length);
		}

		/// <summary>
		/// An IOException is stored in LastError instead of thrown, and WriteData writes nothing
		/// further once LastError is set.
		/// </summary>
		private void WriteToStream(byte[] data, int offset, int count)
		{
			try
			{
				outputStream.WriteBuffered(data, offset, count);
			}
			catch (System.IO.IOException ex)
			{
				LastError = ex;
			}
		}

		private void LogBuffer(byte[] data, int offset, int count)
		{
			if (loggedBytes < 2097152 && logger != null && verbosity >= 3)
			{
				logger.Log(3, "", "Current buffer data:");
				logger.Log(3, "", data, offset, count);
				// Adds the full array length, not count, toward the 2097152-byte logging cap.
				loggedBytes += data.Length;
			}
		}

		/// <summary>
		/// The codec is created on first use with setting 2. Each slice is then fed in and flushed
		/// right away.
		/// </summary>
		private void WriteChunked(byte[] data, int offset, int count)
		{
			if (chunkWriter == null)
			{
				chunkWriter = new CompressionCodec(this);
				chunkWriter.x(2);
			}
			chunkWriter.L(data, offset, count);
			chunkWriter.f();
		}

		/// <summary>
		/// The decoder is created on the first data block. A byte-order mark found there is skipped
		/// by the new offset and length. Only the first decoding failure is kept in LastError.
		/// </summary>
		private void Decode(byte[] data, int offset, int count)
		{
			int length = count;
			if (decoder == null)
			{
				int[] range = CreateDecoder(data, offset, length);
				offset = range[0];
				length = range[1];
			}
			try
			{
				decoder.Write(data, offset, length);
			}
			catch (System.Exception ex)
			{
				if (LastError == null)
				{
					LastError = ex;
				}
			}
		}

		/// <summary>
		/// With OverrideCharset on, the configured charset is used and no mark is skipped.
		/// Otherwise DetectCharset looks for a byte-order mark. For example, a 3-byte mark in a
		/// 100-byte block gives offset 3 and count 97.
		/// </summary>
		private int[] CreateDecoder(byte[] data, int offset, int count)
		{
			if (overrideCharset)
			{
				decoder = new StreamingDecoder(charset, this);
			}
			else
			{
				bool[] found = new bool[1];
				int[] bomLength = new int[1];
				string encoding = DetectCharset(data, charset, found, bomLength);
				if (found[0])
				{
					count -= bomLength[0];
					offset = bomLength[0];
				}
				decoder = new StreamingDecoder(encoding, this);
			}
			return new int[]
			{
				offset,
				count
			};
		}

		/// <summary>
		/// Returns the detected charset only when a byte-order mark was found, otherwise the
		/// default. Being virtual, it can be overridden to change detection.
		/// </summary>
		protected internal virtual string DetectCharset(byte[] data, string defaultCharset, bool[] found, int[] bomLength)
		{
			string detected = AttributeMatcher.Je(data, found, bomLength);
			if (found[0])
			{
				return detected;
			}
			return defaultCharset;
		}

		public long GetPendingBytes()
		{
			return pendingBytes;
		}

		public string GetContentType()
		{
			return contentType;
		}

		public ByteBuilder GetTextBuffer()
		{
			return textBuffer;
		}

		public IBinaryStream GetOutputStream()
		{
			return outputStream;
		}

		public void SetOutputStream(IBinaryStream stream)
		{
			outputStream = stream;
		}

		public void SetInputSource(IDocumentEditor source)
		{
			inputSource = source;
		}

		public void SetBuffering(bool enabled)
		{
			buffering = enabled;
		}

		public void SetRetryOnComplete(bool enabled)
		{
			finishOnComplete = enabled;
		}

		/// <summary>
		/// Example: after WriteData reports position 4096, this call adds 4096 to the total, clears
		/// the pending value and returns the new total.
		/// </summary>
		public long FlushBytes()
		{
			totalBytes += pendingBytes;
			pendingBytes = 0L;
			return totalBytes;
		}

		/// <summary>
		/// Matches the five scheme names without regard to case. Null, empty or unknown text gives
		/// UNKNOWNTYPE, and OnNamedIndex then accepts a 401 body at once.
		/// </summary>
		private AuthScheme ParseAuthScheme(string scheme)
		{
			if (!AttributeMatcher.IsNullOrEmpty(scheme))
			{
				if (AttributeMatcher.EqualsIgnoreCase(scheme, "None"))
				{
					return AuthScheme.NONE;
				}
				if (AttributeMatcher.EqualsIgnoreCase(scheme, "Basic"))
				{
					return AuthScheme.BASIC;
				}
				if (AttributeMatcher.EqualsIgnoreCase(scheme, "Digest"))
				{
					return AuthScheme.DIGEST;
				}
				if (AttributeMatcher.EqualsIgnoreCase(scheme, "NTLM"))
				{
					return AuthScheme.NTLM;
				}
				if (AttributeMatcher.EqualsIgnoreCase(scheme, "Negotiate"))
				{
					return AuthScheme.NEGOTIATE;
				}
			}
			return AuthScheme.UNKNOWNTYPE;
		}
	}

	/// <summary>
	/// Lazily created singleton that builds the layered storage stack for a connection's storage
	/// kind.
	/// </summary>
	class ConnectionFactory
	{
		private ConnectionFactory()
		{
		}

		/// <summary>
		/// Double-checked locking: the first check avoids the lock after creation, and the second
		/// check inside the lock stops two threads from both creating an instance.
		/// </summary>
		public static ConnectionFactory GetInstance()
		{
			if (instance == null)
			{
				lock (syncRoot)
				{
					if (instance == null)
					{
						instance = new ConnectionFactory();
					}
				}
			}
			return instance;
		}

		public IDocumentEditor CreateConnection(ConnectionSettings3 settings)
		{
			return BuildStorage(settings, new ResponseHandler(settings));
		}

		/// <summary>
		/// Kinds are tested against each provider's list in this order, and the first match wins.
		/// Each provider gets its own mix of recursion, depth filtering, parent-folder and copy
		/// decorators. A kind missing from supportedKinds or from every provider list throws a
		/// ParseException with code "500".
		/// </summary>
		public IDocumentEditor BuildStorage(ConnectionSettings3 settings, ResponseHandler handler)
		{
			StorageKind kind = settings.GetStorageType();
			IDocumentEditor storage = null;
			IDocumentEditor source = null;
			if (Contains(supportedKinds, kind))
			{
				if (Contains(BoxStorage.GetSupportedTypes(), kind))
				{
					source = new BoxStorage(settings, handler);
					storage = new RecursiveStorageDecorator(new RecursiveStorage(source, settings), settings);
				}
				else if (Contains(AzureBlobStorage.GetStorageFeatures(), kind))
				{
					source = new AzureBlobStorage(settings, handler);
					storage = new StorageWrapper(new DirectoryCopyingStorage(new RecursiveStorageDecorator(new ParentFolderAddingStorage(new RecursiveStorage(source, settings)), settings), settings));
				}
				else if (Contains(DropboxStorage.GetSupportedTypes(), kind))
				{
					source = new DropboxStorage(settings, handler);
					storage = new DepthFilteringStorage(source, settings);
				}
				else if (Contains(FtpStorage.GetSupportedTypes(), kind))
				{
					source = new FtpStorage(settings, handler);
					storage = new StorageWrapper(new CopyViaTempStorage(new RecursiveStorage(source, settings), handler, settings));
				}
				else if (Contains(SftpStorage.SupportedTypes(), kind))
				{
					source = new SftpStorage(settings, handler);
					storage = new StorageWrapper(new CopyViaTempStorage(new RecursiveStorage(source, settings), handler, settings));
				}
				else if (Contains(HttpStorage.GetSupportedKinds(), kind))
				{
					source = new HttpStorage(settings, handler);
					storage = source;
				}
				else if (Contains(LocalStorage.GetSupportedKinds(), kind))
				{
					source = new LocalStorage(settings, handler);
					storage = new StorageWrapper(new RecursiveStorage(source, settings));
				}
				else if (Contains(DataLakeStorage.GetStorageFeatures(), kind))
				{
					source = new DataLakeStorage(settings, handler);
					storage = new DepthFilteringStorage(source, settings);
				}
				else if (Contains(SharePointSoapStorage.SupportedTypes(), kind))
				{
					source = new SharePointSoapStorage(settings, handler);
					storage = new RecursiveStorage(source, settings);
				}
				else if (Contains(SharePointGraphStorage.SupportedTypes(), kind))
				{
					source = new SharePointGraphStorage(settings, handler);
					storage = new RecursiveStorage(source, settings);
				}
				else if (Contains(GoogleDriveStorageSource.GetSupportedTypes(), kind))
				{
					source = new GoogleDriveStorageSource(settings, handler);
					storage = source;
				}
				else if (Contains(OneDriveStorage.GetSupportedKinds(), kind))
				{
					source = new OneDriveStorage(settings, handler);
					storage = new RecursiveStorage(source, settings);
				}
				else if (Contains(GoogleCloudStorage.GetSupportedTypes(), kind))
				{
					source = new GoogleCloudStorage(settings, handler);
					storage = new ParentFolderAddingStorage(source);
					storage = new StorageWrapper(new RecursiveStorageDecorator(new DepthFilteringStorage(storage, settings), settings, false));
				}
				else if (Contains(S3Storage2.SupportedTypes(), kind))
				{
					source = new S3Storage2(settings, handler);
					storage = new ParentFolderAddingStorage(source);
					storage = new RecursiveStorageDecorator(new DepthFilteringStorage(storage, settings), settings);
				}
				else if (Contains(AzureFileStorage.GetSupportedTypes(), kind))
				{
					source = new AzureFileStorage(settings, handler);
					storage = new RecursiveStorage(source, settings);
				}
				else if (Contains(S3Storage.GetSupportedKinds(), kind))
				{
					source = new S3Storage(settings, handler);
					storage = new ParentFolderAddingStorage(source);
					storage = new DepthFilteringStorage(storage, settings);
				}
				else if (Contains(HttpFileStorage.GetStorageFeatures(), kind))
				{
					source = new HttpFileStorage(settings, handler);
					storage = new RecursiveStorage(source, settings);
				}
			}
			if (storage == null)
			{
				throw new ParseException("500", "The selected storage source is not supported!");
			}
			// Every stack then gets the same outer layers: archive handling, then error handling,
			// then retries. Tracing adds logging around the result, which is also given the
			// unwrapped source.
			storage = new ErrorHandlingStorage(new ArchiveAwareStorage(storage, settings, handler), settings, handler);
			storage = ReflectionStorageBase.AsStorage(new RetryingRequestHandler(storage, settings, handler));
			if (ConnectionSettings3.TraceEnabled)
			{
				storage = new LoggingStorage(storage, source);
			}
			// The outermost storage is registered last, so a cancellation seen in
			// ResponseHandler.WriteData closes the whole stack.
			handler.SetInputSource(storage);
			return storage;
		}

		/// <summary>
		/// Detects the kind from the URI and connection in the same way as ConnectionSettings3
		/// does, then checks it against the factory's gate list.
		/// </summary>
		public bool IsSupportedType(string uri, EvdeFen.Sql.IDataConnection connection)
		{
			return Contains(supportedKinds, ConnectionTypeRegistry.DetectConnectionType(uri, connection));
		}

		private bool Contains(StorageKind[] kinds, StorageKind kind)
		{
			foreach (StorageKind candidate in kinds)
			{
				if (kind == candidate)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gate list checked before any provider. A kind must appear here and also in one
		/// provider's supported list to be built.
		/// </summary>
		private static StorageKind[] supportedKinds = new StorageKind[]
		{
			StorageKind.AZUREBLOB,
			StorageKind.DROPBOX,
			StorageKind.GOOGLEDRIVE,
			StorageKind.AZUREDATALAKE,
			StorageKind.ONEDRIVE,
			StorageKind.SHAREPOINT,
			StorageKind.SHAREPOINTONLINE,
			StorageKind.BOX,
			StorageKind.FTP,
			StorageKind.FTPS,
			StorageKind.SFTP,
			StorageKind.HTTP,
			StorageKind.HTTPS,
			StorageKind.FILE,
			StorageKind.ABFS,
			StorageKind.ABFSS,
			StorageKind.STREAM,
			StorageKind.ONEDRIVEBUSINESS,
			StorageKind.AMAZONS3,
			StorageKind.S3_COMPATIBLE,
			StorageKind.OS,
			StorageKind.WASABI,
			StorageKind.DIGITALOCEANSPACES,
			StorageKind.AZUREFILE,
			StorageKind.GOOGLECLOUDSTORAGE,
			StorageKind.WEBHDFS,
			StorageKind.WEBHDFSS,
			StorageKind.IBMOBJECTSTORAGE
		};

		/// <summary>
		/// Volatile, so the unlocked check in GetInstance sees a fully constructed instance.
		/// </summary>
		private static volatile ConnectionFactory instance = null;

		private static object syncRoot = new object();
	}

	/// <summary>
	/// Per-connection settings. It holds the merged property set, the detected storage kind, the
	/// remote path and the parts parsed from the URI, and it hands out the context, logger,
	/// cancellation token and streams.
	/// </summary>
	class ConnectionSettings3
	{
		private readonly ICancellationToken cancellation;

		private readonly ConnectionContext context;

		private readonly ConnectionContext2 connection;

		private string remotePath = "";

		private readonly EvdeFen.Sql.ILogger logger;

		private readonly CertificateValidatorBase certificateValidator;

		private string uri;

		private ValueMap<string, string> pathParts = new ValueMap<string, string>();

		private StorageKind storageKind;

		private string charset;

		private bool overrideCharset;

		private int maxThreads;

		private JsonNodeBuilder properties;

		private IBinaryStream rowStream;

		private IStreamListener output;

		private IBinaryStream activeStream;

		public static bool TraceEnabled;

		/// <summary>
		/// Takes the URI from the overrides' "URI" value, so overrides must not be null for this
		/// overload.
		/// </summary>
		public ConnectionSettings3(ConnectionContext parentContext, JsonNodeBuilder overrides) : this(parentContext, overrides, overrides.jlu("URI"))
		{
		}

		/// <summary>
		/// The logger is read before the certificate validator is built, so a validator failure can
		/// be logged before being rethrown as ProviderException. MaxThreads defaults to 5 when
		/// missing or not a number.
		/// </summary>
		public ConnectionSettings3(ConnectionContext parentContext, JsonNodeBuilder overrides, string uri)
		{
			this.uri = uri;
			context = CreateContext(parentContext, overrides);
			cancellation = (ICancellationToken) context.GetObject("cancellation");
			connection = (ConnectionContext2) context.GetObject("connection");
			logger = connection.GetLogger();
			try
			{
				certificateValidator = SslConfigurator.CreateValidator(overrides);
			}
			catch (System.Exception ex)
			{
				SslConfigurator.LogInitializationFailure(logger, ex);
				throw new ProviderException(ex);
			}
			maxThreads = AttributeMatcher.ParseInt(connection.GetConnectionProperty("MaxThreads"), 5);
			Initialize();
		}

		/// <summary>
		/// Creates a child context whose input holds the parent's properties and then the
		/// overrides. The overrides are copied last, so on a name clash the bag receives the
		/// override value last.
		/// </summary>
		private static ConnectionContext CreateContext(ConnectionContext parentContext, JsonNodeBuilder overrides)
		{
			IContextBuilder builder = ((ContextWrapper) parentContext).m();
			IContextBuilder childBuilder = builder.y(builder.f(), null, null, null);
			PropertyBag bag = new PropertyBag();
			CopyProperties(bag, parentContext.GetInput());
			CopyProperties(bag, overrides);
			childBuilder.gp(bag);
			ContextWrapper wrapper = new ContextWrapper(childBuilder);
			((ContextOptions) wrapper.GetInput()).f(true);
			return wrapper;
		}

		/// <summary>
		/// A null source adds nothing. In the IsEmpty branch, the first value of each column is
		/// copied. Otherwise repeated values get numbered names, so a name with three values
		/// becomes "Header", "Header#2" and "Header#3".
		/// </summary>
		private static void CopyProperties(PropertyBag bag, JsonNodeBuilder source)
		{
			if (source == null)
			{
				return;
			}
			if (source.IsEmpty())
			{
				IDataValueProvider names = AttributeMatcher.fB(source.GetColumns());
				while (names.HasValue())
				{
					string name = (string) names.GetValue();
					bag.HX(name, source.jlu(name));
				}
				return;
			}
			foreach (string name in source.GetNames())
			{
				for (int count = source.jlk(name), index = 0; index < count; index++)
				{
					string suffix = index != 0 ? "#" + (index + 1) : "";
					bag.HX(name + suffix, source.Get(name, index));
				}
			}
		}

		/// <summary>
		/// Reads the charset, which defaults to "utf-8", and OverrideCharset, which defaults to
		/// false. It then detects the storage kind and parses the URI. Any parse failure is turned
		/// into a ParseException by ErrorMapper.ToServiceException.
		/// </summary>
		private void Initialize()
		{
			properties = context.GetInput();
			charset = AttributeMatcher.Coalesce(properties.jlu("charset"), "utf-8");
			overrideCharset = AttributeMatcher.ToBoolean(properties.jlu("OverrideCharset"), false);
			ConnectionContext2 conn = (ConnectionContext2) context.GetObject("connection");
			storageKind = ConnectionTypeRegistry.DetectConnectionType(uri, conn);
			if (storageKind == StorageKind.AZUREFILE || storageKind == StorageKind.AZUREBLOB || storageKind == StorageKind.ABFS || storageKind == StorageKind.ABFSS)
			{
				// For Azure kinds with a shared access signature, "sig" is added to the sensitive
				// URL parameters, turning "" into "sig" and "token" into "token,sig". Handlers
				// read that list after construction, so they see the added name.
				if (!AttributeMatcher.IsNullOrEmpty(AttributeMatcher.Coalesce(GetProperty("AzureSharedAccessSignature"), GetConnectionProperty("AzureSharedAccessSignature"))))
				{
					string sensitiveParams = GetProperty("sensitiveurlparams");
					SetProperty("sensitiveurlparams", AttributeMatcher.IsNullOrEmpty(sensitiveParams) ? "sig" : sensitiveParams + ",sig");
				}
			}
			try
			{
				ParseUri(conn, storageKind, uri);
			}
			catch (System.Exception ex)
			{
				throw ErrorMapper.ToServiceException(ex);
			}
		}

		/// <summary>
		/// Fills remotePath and pathParts for each kind. Remote path and file parts found in
		/// pathParts are appended afterwards. The leading separator is removed except for FILE and
		/// kinds known to ConnectionTypeRegistry.
		/// </summary>
		private void ParseUri(ConnectionContext2 conn, StorageKind kind, string uriText)
		{
			bool leadingSeparator;
			if (kind == StorageKind.FTP || kind == StorageKind.FTPS)
			{
				pathParts = ConnectionStringParser2.ParseFtpConnection(uriText);
			}
			else if (kind == StorageKind.WEBHDFS || kind == StorageKind.WEBHDFSS)
			{
				string[] parts = ConnectionStringParser2.ParseWebHdfsUri(uriText);
				pathParts = new ValueMap<string, string>();
				pathParts.MI("baseUrl", parts[0]);
				remotePath = parts[1];
			}
			else if (kind == StorageKind.SFTP)
			{
				pathParts = ConnectionStringParser2.ParseSftpConnection(uriText);
			}
			else if (kind == StorageKind.HTTP || kind == StorageKind.HTTPS)
			{
				// Uses the uri field rather than uriText, so the whole URI becomes the remote
				// path.
				AttributeMatcher.gJ(uri);
				pathParts = new ValueMap<string, string>();
				remotePath = uri;
			}
			else if (kind == StorageKind.FILE)
			{
				// Also rewrites the uri field with the normalised separators.
				uri = ConnectionStringParser2.NormalizePathSeparators(uri);
				remotePath = uri;
			}
			else if (kind == StorageKind.STREAM)
			{
				// A stream cached under "STREAM" in the connection's config store is reused.
				// Otherwise, the first connection property that yields a stream is used and
				// cached, with a buffer of RowScanDepth times 2048. The default of 1000 gives
				// 2048000.
				ConfigStore store = conn.HK();
				IBinaryStream stream = (IBinaryStream) store.juu("STREAM");
				if (stream == null)
				{
					int scanDepth = AttributeMatcher.ParseInt(GetProperty("RowScanDepth"), 1000);
					using (ItemEnumerator<string> names = new ItemEnumerator<string>(conn.ListConnectionPropertyNames()))
					{
						while (names.MoveNext())
						{
							string name = names.Current;
							stream = StreamFactory.o(conn.b(name), false, scanDepth * 2048);
							if (stream != null)
							{
								store.VW("STREAM", stream);
								break;
							}
						}
					}
				}
				rowStream = stream;
			}
			else if (kind == StorageKind.ABFS || kind == StorageKind.ABFSS)
			{
				string fileSystem = "";
				string account = properties.jlu("account");
				string environment = properties.jlu("AzureEnvironment");
				PatternMatcher fullPattern = new PatternMatcher("abfs[s]{0,1}:\\/\\/([a-z0-9-]+)@([a-z0-9]+)\\.dfs\\.core\\.windows\\.net(\\/.*){0,1}");
				PatternMatcher shortPattern = new PatternMatcher("abfs[s]{0,1}:\\/\\/([a-z0-9-]+)(\\/.*){0,1}");
				if (fullPattern.jSE(uriText))
				{
					MatchEnumerator match = fullPattern.jSF(uriText);
					fileSystem = match.q(1);
					account = match.q(2);
					remotePath = match.q(3);
				}
				else if (shortPattern.jSE(uriText))
				{
					MatchEnumerator match = shortPattern.jSF(uriText);
					fileSystem = match.q(1);
					remotePath = match.q(2);
				}
				if (AttributeMatcher.IsNullOrEmpty(fileSystem))
				{
					throw new ProviderException("Please specify the filesystem for the URI (e.g. abfss://myfilesystem/myuri)");
				}
				if (AttributeMatcher.IsNullOrEmpty(account))
				{
					throw new ProviderException("The AzureAccount connection property is required for connecting to Azure Data Lake Gen2 storage.");
				}
				pathParts.MI("ADLGen2FileSystem", fileSystem);
				pathParts.MI("ADLGen2Account", account);
				pathParts.MI("ADLGen2Domain", AdlsUrlHelper.BuildEndpointUrl(uriText, account, environment));
			}
			else if (kind == StorageKind.AMAZONS3 || kind == StorageKind.GOOGLECLOUDSTORAGE || kind == StorageKind.IBMOBJECTSTORAGE || ConnectionTypeRegistry.ContainsKnownType(kind))
			{
				// The bucket is the part of the root after the kind's URI prefix, with one
				// trailing '/' removed. The rest of the URI after the root becomes the remote
				// path.
				string root = StoragePathHelper.GetRootPrefix(uriText);
				string prefix = ConnectionTypeRegistry.UriPrefixOf(kind);
				string bucket = StringHelper.Substring(root, prefix.Length);
				if (AttributeMatcher.IsNullOrEmpty(bucket))
				{
					throw new ProviderException("The bucket name is required for connecting to storage.");
				}
				if (bucket.EndsWith("/"))
				{
					bucket = StringHelper.Substring(bucket, 0, bucket.Length - 1);
				}
				pathParts.MI("BucketName", bucket);
				string path = "";
				if (root.Length <= uriText.Length)
				{
					path = StringHelper.Substring(uriText, root.Length);
				}
				pathParts.MI("remotepath", path);
			}
			else
			{
				pathParts = ConnectionStringParser2.ParseCloudConnection(kind, uriText);
			}
			if (pathParts.ContainsKey("remotepath"))
			{
				remotePath += pathParts.D("remotepath");
			}
			if (pathParts.ContainsKey("remotefile"))
			{
				remotePath += pathParts.D("remotefile");
			}
			leadingSeparator = StoragePathHelper.HasLeadingSeparator(remotePath);
			// Non-short-circuit & evaluates both sides. The result is true only when the kind is
			// neither FILE nor a registry-known kind and the path starts with a separator.
			if ((kind != StorageKind.FILE && !ConnectionTypeRegistry.ContainsKnownType(kind)) & leadingSeparator)
			{
				remotePath = StringHelper.Substring(remotePath, 1);
			}
		}

		public void SetProperty(string name, string value)
		{
			properties.cB(name, value);
		}

		public string GetProperty(string name)
		{
			return properties.jlu(name);
		}

		public string GetIndexedProperty(string name, int index)
		{
			return properties.Get(name, index);
		}

		public string GetStringOrDefault(string name, string defaultValue)
		{
			return AttributeMatcher.Coalesce(GetProperty(name), defaultValue);
		}

		public int GetPropertyCount(string name)
		{
			return properties.jlk(name);
		}

		public int GetIntProperty(string name, int defaultValue)
		{
			return AttributeMatcher.ParseInt(properties.jlu(name), defaultValue);
		}

		public bool GetBoolProperty(string name, bool defaultValue)
		{
			return AttributeMatcher.ToBoolean(properties.jlu(name), defaultValue);
		}

		public string GetPathPart(string name)
		{
			return pathParts.D(name);
		}

		/// <summary>
		/// Reads the parsed URI parts, not the connection properties, and returns the default when
		/// the part is missing or empty.
		/// </summary>
		public string GetPropertyOrDefault(string name, string defaultValue)
		{
			return AttributeMatcher.Coalesce(pathParts.D(name), defaultValue);
		}

		public string GetConnectionProperty(string name)
		{
			return connection.GetConnectionProperty(name);
		}

		public ConnectionContext2 GetConnection()
		{
			return connection;
		}

		public ItemList<string> GetPathKeys()
		{
			IDataValueProvider keys = pathParts.f();
			ItemList<string> result = new ItemList<string>();
			while (keys.HasValue())
			{
				result.Add((string) keys.GetValue());
			}
			return result;
		}

		public string GetCharset()
		{
			return charset;
		}

		public bool IsOverrideCharset()
		{
			return overrideCharset;
		}

		public StorageKind GetStorageType()
		{
			return storageKind;
		}

		public string GetRemotePath()
		{
			return remotePath;
		}

		public IBinaryStream GetRowStream()
		{
			return rowStream;
		}

		public IStreamListener GetOutput()
		{
			return output;
		}

		public IBinaryStream GetActiveStream()
		{
			return activeStream;
		}

		public void SetActiveStream(IBinaryStream stream)
		{
			activeStream = stream;
		}

		public ConnectionContext GetContext()
		{
			return context;
		}

		public ICancellationToken GetCancellation()
		{
			return cancellation;
		}

		public JsonNodeBuilder GetProperties()
		{
			return properties;
		}

		public EvdeFen.Sql.ILogger GetLogger()
		{
			return logger;
		}

		/// <summary>
		/// Returns the certificate validator built from the overrides in the constructor.
		/// </summary>
		public CertificateValidatorBase GetRetryPolicy()
		{
			return certificateValidator;
		}

		public int GetMaxThreads()
		{
			return maxThreads;
		}

		/// <summary>
		/// Does nothing unless TraceEnabled is set. Frame 2 of a stack trace taken here is the
		/// caller of the method that called Trace, and its type and method name are printed with
		/// the time and the message.
		/// </summary>
		public static void Trace(string message)
		{
			if (!TraceEnabled)
			{
				return;
			}
			string time = DateTimeValue2.T().jSI("HH:mm:ss.SSS");
			System.Diagnostics.StackFrame frame = new System.Diagnostics.StackTrace().GetFrame(2);
			string caller = frame.GetMethod().DeclaringType.FullName + "#" + frame.GetMethod().Name;
			string[] values = new string[]
			{
				time,
				caller,
				message
			};
			Console.Out.WriteLine(AttributeMatcher.DX("{0} [{1}]\r\n\t>> {2}\n", values));
		}
	}
}
