using System;
using System.Threading;

namespace rxo220k
{
	/// <summary>
	/// Job which appends a chunk of data to an open Dropbox upload session.
	/// </summary>
internal sealed class DropboxAppendSessionJob : Wvv
{
	private readonly int activityId;
	private readonly string sessionId;
	private readonly long fileSize;
	private readonly bool close;
	private readonly byte[] chunkArray;
	private readonly JKI propertyBag;
	public DropboxAppendSessionJob(int preID, string id, byte[] data, long size, bool isClose, JKI preProp)
	{
		activityId = preID;
		sessionId = id;
		fileSize = size;
		chunkArray = data;
		close = isClose;
		propertyBag = preProp;
	}
	public void Em(aRQ activityObj)
	{
		WBS httpRequest = Common.prepareRequest(propertyBag, false);
		httpRequest.mu("https://content.dropboxapi.com/2/files/upload_session/append_v2");
		httpRequest.Fc("application/octet-stream");
		WDm req = new WDm();
		req.J(false);
		req.M("/json/cursor/session_id", sessionId, WDC<WDK>.P);
		// The offset must equal the number of bytes already accepted by the session, or the
		// service rejects the chunk.
		req.M("/json/cursor/offset", WnC.ms(fileSize), WDC<WDK>.eej);
		if (close)
		{
			req.M("/json/close", WnC.mH(close), WDC<WDK>.I);
		}
		httpRequest.g("Dropbox-API-Arg", req.ToString());
		WQv connection = new WQv(httpRequest);
		connection.J(chunkArray);
		connection.J();
	}
	public string Es()
	{
		return "DropboxAppendSessionJob-" + activityId;
	}
}

/// <summary>
/// Listener to check if the activity has terminated by exception (or not).
/// </summary>
internal sealed class TerminateStatusListener : Wvz
{
	private System.Exception exception;
	private int count;

	public void EP(aRQ activityObj)
	{
	}

	public void EQ(aRQ activityObj)
	{
	}

	public void EO(aRQ activityObj)
	{
	}

	public void jW(aRQ activityObj, Wvv jb)
	{
	}

	/// <summary>
	/// This method is invoked by the context immediately after to executing the activity and only if the activity terminated successfully.
	/// </summary>
	/// <param name="activityObj" type="aRQ"></param>
	public void jh(aRQ activityObj, Wvv jb)
	{
		Interlocked.Increment(ref count);
	}

	/// <summary>
	/// This method is invoked by the context immediately after to executing the activity and only if the activity terminated by an exception.
	/// </summary>
	/// <param name="activityObj" type="aRQ"></param>
	public void YW(aRQ activityObj, Wvv jb, System.Exception e)
	{
		// The count includes failures, so it equals the number of finished activities; only the
		// last exception is kept.
		Interlocked.Increment(ref count);
		exception = e;
	}

	public System.Exception getException()
	{
		return exception;
	}

	public int getCount()
	{
		return count;
	}
}

/// <summary>
/// Lists the entries of a Dropbox folder, following the listing cursor until all pages are read.
/// </summary>
internal sealed class Directories : WBz
{
	private JJy directoryEls;
	private string nextToken;

	public JJy directory(JKI propertyBag, string path)
	{
		directoryEls = JKW.J(propertyBag);
		bool subDir = WnC.Ef(propertyBag.zD("IncludeSubdirectories"), false);
		// A retrieval depth of 0 forces a non-recursive request even when subdirectories were
		// asked for; any other depth is left for a filtering wrapper to apply.
		if (WnC.EC(propertyBag.zD("DirectoryRetrievalDepth"), -1) == 0)
		{
			subDir = false;
		}
		path = cleanPath(path);
		WBS httpRequest = Common.prepareRequest(propertyBag, false);
		do
		{
			string dropboxEndpoint = "https://api.dropboxapi.com/2/files/list_folder";
			WDm req = new WDm();
			if (nextToken != null) // if this is a subsequent API call
			{
				dropboxEndpoint = dropboxEndpoint + "/continue";
				req.M("/json/cursor", nextToken, WDC<WDK>.P);
			}
			else
			{
				req.M("/json/path", path, WDC<WDK>.P);
				req.M("/json/recursive", WnC.mH(subDir), WDC<WDK>.I);
			}
			httpRequest.mu(dropboxEndpoint);
			WDy svcDocParser = new WDy(propertyBag.B());
			svcDocParser.o(this);
			JIa<string> jp = new JIa<string>();
			jp.Add("/json/");
			jp.Add("/json/entries/");
			svcDocParser.vX(jp);
			ItX connection = new ItX(httpRequest, (WyP)svcDocParser);
			connection.o(req.ToString());
			try
			{
				connection.K();
			}
			catch (IDH e)
			{
				// A not_folder error ends the listing with what was gathered so far instead of
				// failing; every other service error is rethrown.
				if ((WnC.vp(e)).Contains("not_folder"))
				{
					hasMore = false;
				}
				else
				{
					throw e;
				}
			}
			finally
			{
				connection.B();
			}
		} while ((hasMore && nextToken != null));
		return directoryEls;
	}
	public void UG(IDn jsonObj)
	{
		IDt jsonObjMap = jsonObj.nW();
		nextToken = jsonObjMap.nk("cursor");
		// Each parsed node overwrites cursor and has_more, so the loop in directory sees the
		// values of the last page read.
		hasMore = WnC.Ef(jsonObjMap.nk("has_more"), false);
		if (jsonObjMap.nk(".tag") != null)
		{
			bool isDir = jsonObjMap.nk(".tag").Equals("folder");
			// A missing server_modified gives -1 rather than failing the whole page.
			long timestamp = WnC.mU(jsonObjMap.nk("server_modified")) ? -1L : WSy.e(jsonObjMap.nk("server_modified")).nB();
			// A folder entry is listed as not-a-file; the leading '/' of path_lower is stripped so
			// listed paths are relative to the root.
			directoryEls.Add(new JJz(JJv.DROPBOX, truncateBucket(jsonObjMap.nk("path_lower")), jsonObjMap.nk("name"), !isDir, timestamp));
		}
	}

	/// <summary>
	/// Makes sure the path starts with '/' and removes a trailing '/'.
	/// </summary>
	/// <param name="path"></param>
	private static string cleanPath(string path)
	{
		if (!WnC.mU(path))
		{
			if (path[0] != '/')
			{
				path = "/" + path;
			}
			if (path[path.Length - 1] == '/')
			{
				path = JIt.o(path, 0, path.Length - 1);
			}
		}
		// An empty or null path becomes "", which the listing call takes as the root; "docs/"
		// becomes "/docs".
		return WnC.Es(path, "");
	}
	private static string truncateBucket(string path)
	{
		if (path.StartsWith("/"))
		{
			path = JIt.K(path, 1);
		}
		return path;
	}
	private bool hasMore = false;
}

internal sealed class DropboxSource : JJQ, WzU
{
	private readonly JKI propertyBag;
	private readonly JKR sharedMem;
	private WQv connection;

	internal DropboxSource(JKI preP, JKR preSM)
	{
		propertyBag = preP;
		sharedMem = preSM;
	}
	/// <summary>
	/// called when starting the download.
	/// </summary>
	/// <param name="resource"></param>
	public void zW(JJz resource)
	{
		WBS httpRequest = Common.prepareRequest(propertyBag, true);
		httpRequest.g("Dropbox-API-Arg", "{\"path\": \"" + escapePath(resource.g()) + "\"}");
		connection = new WQv(httpRequest);
		connection.x(sharedMem);
		connection.a();
	}
	public JJy zh(JJz resource)
	{
		return new Directories().directory(propertyBag, resource.g());
	}
	/// <summary>
	/// Close the downloads.
	/// </summary>
	public void PmC()
	{
		if (sharedMem != null)
		{
			sharedMem.t();
		}
		if (connection != null)
		{
			connection.l();
		}
	}

	/// <summary>
	/// This function is used to delete the files from the directory.
	///  This will return true or fail.
	/// </summary>
	/// <param name="resource"></param>
	/// <returns></returns>
	public bool zL(JJz resource)
	{
		try
		{
			WBS httpRequest = Common.prepareRequest(propertyBag, false);
			httpRequest.mu("https://api.dropboxapi.com/2/files/delete_v2");
			connection = new WQv(httpRequest);
			connection.K("{\"path\": \"" + escapePath(resource.g()) + "\"}");
			string jsonResp = (new WBD()).r(connection);
			if (!WnC.mU(jsonResp))
			{
				IBS jsonParser = new IBS();
				jsonParser.V(true);
				jsonParser.a(jsonResp);
				jsonParser.c();
				// Deletion counts as successful only with a success status and metadata id in the
				// reply.
				return JKW.B(connection.t()) && jsonParser.Z("/json/metadata/id");
			}
		}
		catch (System.Exception e)
		{
			JKW.p(propertyBag.J(), e);
			return false;
		}
		return false;
	}

	/// <summary>
	/// This method copies the remote item into the destination folder.
	/// </summary>
	/// <param name="source"></param>
	/// <param name="dest"></param>
	public void hU(JJz source, JJz dest)
	{
		WBS httpRequest = Common.prepareRequest(propertyBag, false);
		httpRequest.mu("https://api.dropboxapi.com/2/files/copy_v2");
		connection = new WQv(httpRequest);
		// The item keeps its name inside the destination folder.
		connection.K("{\"from_path\": \"" + escapePath(source.g()) + "\",\"to_path\": \"" + escapePath((dest.g()) + "/" + source.J()) + "\"}");
		connection.J();
	}

	/// <summary>
	/// This method moves the remote item into the destination folder.
	/// </summary>
	/// <param name="source"></param>
	/// <param name="dest"></param>
	public void hv(JJz source, JJz dest)
	{
		WBS httpRequest = Common.prepareRequest(propertyBag, false);
		httpRequest.mu("https://api.dropboxapi.com/2/files/move_v2");
		connection = new WQv(httpRequest);
		connection.K("{\"from_path\": \"" + escapePath(source.g()) + "\",\"to_path\": \"" + escapePath(dest.g() + "/" + source.J()) + "\"}");
		connection.J();
	}

	/// <summary>
	/// This method will create a new file on the server, and populate it
	/// using data from the specified stream.
	/// </summary>
	/// <param name="resource"></param>
	/// <param name="dataStream"></param>
	public void hD(JJz resource, JWl dataStream)
	{
		// A chunk size of -1 uploads the whole stream in one call; otherwise the upload is done in
		// chunks, 5 being the default ChunkSize.
		if ((WnC.EC(this.propertyBag.zD("ChunkSize"), WnC.EC(this.propertyBag.zb("ChunkSize"), 5))) == -1)
		{
			WBS httpRequest = Common.prepareRequest(propertyBag, false);
			httpRequest.mu("https://content.dropboxapi.com/2/files/upload");
			httpRequest.Fc("application/octet-stream");
			WDm req = new WDm();
			req.J(false);
			req.M("/json/path", escapePath(resource.g()), WDC<WDK>.P);
			req.M("/json/mode", "overwrite", WDC<WDK>.P);
			httpRequest.g("Dropbox-API-Arg", req.ToString());
			connection = new WQv(httpRequest);
			connection.J(WnC.t(dataStream));
			connection.J();
		}
		else
		{
			(new Jaf(propertyBag)).t(escapePath(resource.g()), dataStream);
		}
	}
	/// <summary>
	/// called when the deletion, uploading or downloading completed.
	/// </summary>
	public void UL()
	{
		if (sharedMem != null)
		{
			sharedMem.w();
		}
		if (connection != null)
		{
			connection.S();
		}
	}

	/// <summary>
	/// Gets the storage types served by this source.
	/// </summary>
	public static JJv[] getAuthTypes()
	{
		return new JJv[] {JJv.DROPBOX};
	}

	private string escapePath(string path)
	{
		if (!WnC.mU(path))
		{
			// Repeated slashes are collapsed, a leading '/' is added and a trailing one removed,
			// as Dropbox paths require.
			path = WnC.ir(path, "\\/+", "/");
			if (!path.StartsWith("/"))
			{
				path = "/" + path;
			}
			if (path.EndsWith("/")) // Dropbox drops the trailing slash
			{
				path = JIt.o(path, 0, path.Length - 1);
			}
		}
		return path;
	}
}

/// <summary>
/// Communicates with the Remote.
/// </summary>

internal sealed class Common
{
	 private Common()
	{
	}

	/// <summary>
	/// Builds the HTTP handler.
	/// </summary>
	/// <param name="propertyBag"></param>
	/// <param name="receivingData"></param>
	/// <returns></returns>
	public static WBS prepareRequest(JKI propertyBag, bool receivingData)
	{
		WBS httpRequest = new WBS(propertyBag.u());
		string token = propertyBag.zD("token");
		// A null token fails every request before any network call is made.
		if (token == null)
		{
			throw new IDH("500", "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.");
		}
		httpRequest.N("Bearer " + token);
		if (receivingData)
		{
			httpRequest.mr(10000000);
			httpRequest.mu("https://content.dropboxapi.com/2/files/download");
		}
		else
		{
			httpRequest.Fc("application/json");
		}
		JIR<string, string[]> xmlErrorPaths = new JIR<string, string[]>();
		xmlErrorPaths.hn("errorcodepath", new string[] {"/json/error/.tag", "/json/error/path/.tag"});
		xmlErrorPaths.hn("errormessagepath", new string[] {"/json/error_summary"});
		httpRequest.Fu(xmlErrorPaths);
		if (WnC.Ef(propertyBag.zD("IncludeTeamResources"), false))
		{
			httpRequest.g("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + getTeamNamespaceID(propertyBag) + "\"}");
		}
		return httpRequest;
	}
	/// <summary>
	/// Obtains the namespace id for your team
	/// </summary>
	/// <param name="p"></param>
	/// <returns></returns>
	public static string getTeamNamespaceID(JKI p)
	{
		WEK c = (WEK)p.B().nj("connection");
		string namespaceID = (string)Wfy.pS(c.kd(), "TeamNamespaceID");
		// The namespace id is fetched once per connection and cached; it is only looked up when a
		// token is present.
		if (WnC.mU(namespaceID) && !WnC.mU(p.zD("token")))
		{
			WBS httpRequest = new WBS(p.u());
			httpRequest.mu("https://api.dropboxapi.com/2/users/get_current_account");
			httpRequest.N("Bearer " + p.zD("token"));
			httpRequest.Fc("");
			WBD mgr = new WBD();
			string responseStr = mgr.c(new WQv(httpRequest), "POST");
			IBS parser = new IBS();
			parser.V(true);
			parser.a(responseStr);
			parser.c();
			parser.N("/json/root_info/root_namespace_id");
			namespaceID = WnC.Cf(parser.V(), true);
			// An empty root_namespace_id stops the request rather than sending an empty namespace
			// header.
			if (WnC.mU(namespaceID))
			{
				throw new IDH("500", "Unable to obtain team namespace id!");
			}
			Wfy.q(c.kd(), "TeamNamespaceID", namespaceID);
		}
		return namespaceID;
	}
}

/// <summary>
/// Source which wraps another source, refuses work once it is closed and cleans up its errors.
/// </summary>
internal class JDBCSource : JJQ, WzU
{
	private readonly JJQ connectionObj;
	private readonly JKI propertyBag;
	private readonly JKR sharedMem;
	private bool closed;
	private bool terminateActivity;

	public JDBCSource(JJQ preConnectionObj, JKI preP, JKR preSM)
	{
		connectionObj = preConnectionObj;
		propertyBag = preP;
		sharedMem = preSM;
	}
	/// <summary>
	/// called when starting the download.
	/// </summary>
	/// <param name="resource"></param>
	public void zW(JJz resource)
	{
		checkIfClosed();
		try
		{
			connectionObj.zW(resource);
		}
		catch (System.Exception e)
		{
			ensureCleanException(e);
		}
		checkIfShouldTerminateActivity();
	}

	/// <summary>
	/// Get all the files at the current path.
	/// </summary>
	/// <param name="resource"></param>
	/// <returns></returns>
	public JJy zh(JJz resource)
	{
		checkIfClosed();
		try
		{
			return connectionObj.zh(resource);
		}
		catch (System.Exception e)
		{
			ensureCleanException(e);
		}
		checkIfShouldTerminateActivity();
		return JKW.B();
	}
	/// <summary>
	/// Close the downloads.
	/// </summary>

	public void PmC()
	{
		// The flag is set before the inner source is closed, so errors raised by the interrupted
		// work are recognised as expected.
		terminateActivity = true;
		connectionObj.PmC();
	}

	/// <summary>
	/// This function is used to delete the files from the directory.
	///  This will return true or fail.
	/// </summary>
	/// <param name="resource"></param>
	/// <returns></returns>
	public bool zL(JJz resource)
	{
		checkIfClosed();
		try
		{
			return connectionObj.zL(resource);
		}
		catch (System.Exception e)
		{
			ensureCleanException(e);
		}
		checkIfShouldTerminateActivity();
		return false;
	}

	/// <summary>
	/// This method copies remote file from source to destination path.
	/// </summary>
	/// <param name="source"></param>
	/// <param name="dest"></param>
	public void hU(JJz source, JJz dest)
	{
		checkIfClosed();
		try
		{
			connectionObj.hU(source, dest);
		}
		catch (System.Exception e)
		{
			ensureCleanException(e);
		}
		checkIfShouldTerminateActivity();
	}

	/// <summary>
	/// This method moves remote file from source to destination path.
	/// </summary>
	/// <param name="source"></param>
	/// <param name="dest"></param>
	public void hv(JJz source, JJz dest)
	{
		checkIfClosed();
		try
		{
			connectionObj.hv(source, dest);
		}
		catch (System.Exception e)
		{
			ensureCleanException(e);
		}
		checkIfShouldTerminateActivity();
	}

	/// <summary>
	/// This method will create a new file on the server, and populate it
	/// using data from the specified stream.
	/// </summary>
	public void hD(JJz resource, JWl dataStream)
	{
		try
		{
			connectionObj.hD(resource, dataStream);
		}
		catch (System.Exception e)
		{
			ensureCleanException(e);
		}
		checkIfShouldTerminateActivity();
	}
	/// <summary>
	/// called when the deletion, uploading or downloading completed.
	/// </summary>
	public void UL()
	{
		closed = true;
		connectionObj.UL();
	}

	private void checkIfClosed()
	{
		if (closed)
		{
			// Every operation except upload refuses to run after UL has been called.
			throw new System.Exception("Source is closed.");
		}
	}

	private void checkIfShouldTerminateActivity()
	{
		// An error recorded in shared memory by the transfer is raised after the call returns,
		// even when the call itself succeeded.
		if (sharedMem.c != null)
		{
			throw JKW.r(sharedMem.c);
		}
	}
	/// <summary>
	/// Makes sure that sampled exception message are ok enough.
	/// </summary>
	/// <param name="e"></param>
	private void ensureCleanException(System.Exception e)
	{
		string msg = WnC.vp(e);
		// Interrupted or aborted errors after close or terminate are expected from stopping work
		// and are swallowed.
		if ((closed || terminateActivity) && (msg.ToLower().Contains("interrupted.") || msg.ToLower().Contains("aborted.")))
		{
			return;
		}
		// Errors not already of type WSm are first replaced by any richer message found in the
		// response.
		if (!((e is WSm)))
		{
			e = getExceptionFromWrapMessages(e, msg);
		}
		if ((e is WSm))
		{
			throw e;
		}
		ensureElegantErrorDisplay(e);
	}

	private System.Exception getExceptionFromWrapMessages(System.Exception e, string exMsg)
	{
		try
		{
			WBS request = new WBS();
			request.Fw(propertyBag.u());
			WBJ act = new WBJ(sharedMem.J(), request);
			WSm schemaException = act.l(sharedMem.N().J());
			string errorMsg = WnC.Es(act.S(), "");
			string errorCode = act.p();
			if (schemaException != null)
			{
				if (!WnC.mU(WnC.vp(schemaException)))
				{
					return schemaException;
				}
				else
				{
					WSm ex = new WSm(errorCode, errorMsg); // new Exception with updated messages
					ex.r(schemaException);
					return ex;
				}
			}
			else
			{
				if (!WnC.mU(errorMsg) && !WnC.iG(exMsg, errorMsg, true))
				{
					// If the service message already contains the original one, it is used alone;
					// otherwise the original message is prefixed to avoid losing either.
					string scope = WnC.iG(errorMsg, exMsg, true) ? errorMsg : ((WnC.mU(exMsg)) ? "" : exMsg + " ") + errorMsg;
					return new IDH(errorCode, scope);
				}
			}
		}
		catch (System.Exception)
		{
		}
		return e;
	}

	private void ensureElegantErrorDisplay(System.Exception e)
	{
		string[] toReplace = new string[] {"Cannot conclude ssl handshake", "Socket is closed"};
		WBK.g(e, null, 500, "ERROR", true, toReplace);

		string exceptionMsg = WnC.vp(e);

		// Throttling and gateway statuses are rethrown as WSm with the status code, so callers can
		// tell them apart.
		if (WnC.iG(exceptionMsg, "HTTP protocol error. 429", true))
		{
			throw new WSm("429", exceptionMsg);
		}
		if (WnC.iG(exceptionMsg, "HTTP protocol error. 502", true))
		{
			throw new WSm("502", exceptionMsg);
		}
		if (WnC.iG(exceptionMsg, "HTTP protocol error. 503", true))
		{
			throw new WSm("503", exceptionMsg);
		}
		if (WnC.iG(exceptionMsg, "HTTP protocol error. 504", true))
		{
			throw new WSm("504", exceptionMsg);
		}
		if (WnC.iG(exceptionMsg, "HTTP protocol error. 524", true))
		{
			throw new WSm("524", exceptionMsg);
		}
		if ((e is IDH))
		{
			throw (IDH)e;
		}
		throw new WSG(e);
	}
}

/// <summary>
/// Source which wraps another source and keeps only the listed entries within the configured depth.
/// </summary>
internal sealed class DepthFilterSource : JJQ, WzU
{
	private readonly JJQ source;
	private readonly JKI propertyBag;

	public DepthFilterSource(JJQ preSource, JKI preP)
	{
		source = preSource;
		propertyBag = preP;
	}

	public void zW(JJz resource)
	{
		source.zW(resource);
	}

	public JJy zh(JJz resource)
	{
		JJy listing = JKW.B();
		bool subDir = WnC.Ef(propertyBag.zD("IncludeSubdirectories"), false);
		int depth = WnC.EC(propertyBag.zD("DirectoryRetrievalDepth"), -1);
		if (!subDir)
		{
			depth = 0;
		}
		string path = resource.g();
		using (JIK<JJz> it = source.zh(resource).J())
		{
			while (it.MoveNext())
			{
				JJz entry = it.get_Current();
				// Entries deeper than the limit are dropped; -1 means no limit, and turning
				// subdirectories off forces depth 0.
				if (JKW.S(path, entry) <= depth || depth == -1)
				{
					listing.Add(entry);
				}
			}
		}
		return listing;
	}

	public void PmC()
	{
		source.PmC();
	}

	public bool zL(JJz resource)
	{
		return source.zL(resource);
	}

	public void hU(JJz sourceItem, JJz dest)
	{
		source.hU(sourceItem, dest);
	}

	public void hv(JJz sourceItem, JJz dest)
	{
		source.hv(sourceItem, dest);
	}

	public void hD(JJz resource, JWl dataStream)
	{
		source.hD(resource, dataStream);
	}

	public void UL()
	{
		source.UL();
	}
}

/// <summary>
/// FTP client configured from the connection properties.
/// </summary>
internal sealed class FtpClient : IQz, JaS.EA, JaS.Ec, JaS.Eq, JaS.Ev
{
	private readonly string sslServerCert;
	private readonly string logFile;
	private IQv eventListener;

	public FtpClient(JKI propertyBag)
	{
		sslServerCert = WnC.Es(propertyBag.zD("SSLServerCert"), propertyBag.zD("SSLCert"));
		logFile = propertyBag.zD("Logfile");
		J(true);
		B(2);
		y(propertyBag.g("host", ""));
		N(int.Parse(propertyBag.g("port", "21")));
		if ("true".Equals(propertyBag.K("secure", "").ToLower()))
		{
			o(0);
		}
		l(propertyBag.zD("user"));
		H(propertyBag.zD("password"));
		u(propertyBag.N("Timeout", 60));
		if (propertyBag.M() == JJv.FTP)
		{
			o(3);
		}
		else
		{
			string sslMode = WnC.Es(propertyBag.zD("SSLMode"), WnC.Es(propertyBag.zb("SSLMode"), "Automatic"));
			// Implicit SSL switches to port 990, overriding the configured port.
			if (WnC.Ep(sslMode, "IMPLICIT"))
			{
				N(990);
			}
			V(sslMode);
			JaS.K(this, propertyBag);
		}
		kW("MaskSensitive=true");
		JaS.w(this, propertyBag);
		JaS.S((JaS.Ec)this, propertyBag);
	}

	public void zR(object listener)
	{
		eventListener = (IQv)listener;
		d(eventListener);
	}

	public void nC()
	{
		B();
	}

	/// <summary>
	/// Checks the server certificate against the configured one.
	/// </summary>
	public override void A(byte[] certificate, string subject, string issuer, string fingerprint, bool[] accept)
	{
		if (eventListener != null)
		{
			eventListener.PC(certificate, subject, issuer, fingerprint, accept);
			return;
		}
		// The configured certificate is checked only when the connection has not already accepted
		// the server's certificate; a check failure leaves it rejected.
		if (!accept[0])
		{
			try
			{
				accept[0] = WBm.S(sslServerCert, logFile, certificate, false);
			}
			catch (IDH)
			{
			}
		}
	}

	public override void XF(int level, string message)
	{
		if (eventListener != null)
		{
			eventListener.GR(level, message);
			return;
		}
		if (!WnC.mU(logFile))
		{
			JaS.d(logFile, level, message);
		}
	}

	public string zk(int index)
	{
		return null;
	}

	public string zn(int index)
	{
		return null;
	}

	public void zs(JWl dataStream)
	{
		e((System.IO.Stream)dataStream);
	}

	public void zA(JWl dataStream)
	{
		i((System.IO.Stream)dataStream);
	}
}

/// <summary>
/// Source which reads and writes files on an FTP server.
/// </summary>
internal sealed class FtpSource : JJQ, WzU
{
	private readonly FtpClient ftp;
	private readonly JKI propertyBag;
	private readonly JKR sharedMem;

	internal FtpSource(JKI preP, JKR preSM)
	{
		propertyBag = preP;
		sharedMem = preSM;
		ftp = new FtpClient(preP);
	}

	/// <summary>
	/// called when starting the download.
	/// </summary>
	public void zW(JJz resource)
	{
		JaS.J(ftp, sharedMem, resource);
	}

	public JJy zh(JJz resource)
	{
		return listDirectory(resource, false);
	}

	private JJy listDirectory(JJz resource, bool failOnMissing)
	{
		JJy listing = JKW.J(propertyBag);
		try
		{
			listing = JaS.g((JaS.EA)ftp, propertyBag, sharedMem, resource.g());
		}
		catch (System.Exception e)
		{
			// A missing folder yields an empty listing unless the caller needs to know, as exists
			// does.
			if (!WnC.vp(e).Contains("directory not found") || failOnMissing)
			{
				throw new WSG(e);
			}
		}
		return listing;
	}

	/// <summary>
	/// Close the downloads.
	/// </summary>
	public void PmC()
	{
		if (sharedMem != null)
		{
			sharedMem.t();
		}
		ftp.nO();
	}

	/// <summary>
	/// Deletes the remote item, trying it as a file and as a folder.
	/// </summary>
	public bool zL(JJz resource)
	{
		string path = toRemotePath(resource);
		bool fileDeleted = false;
		bool folderDeleted;
		// Both file and folder deletion are attempted because the item's kind is not known; either
		// success counts.
		try
		{
			ftp.q(path);
			fileDeleted = true;
		}
		catch (System.Exception e)
		{
			JKW.p(propertyBag.J(), e);
		}
		folderDeleted = false;
		try
		{
			ftp.x(path);
			folderDeleted = true;
		}
		catch (System.Exception e)
		{
			JKW.p(propertyBag.J(), e);
		}
		return fileDeleted || folderDeleted;
	}

	public void hU(JJz source, JJz dest)
	{
		throw new WSG("The 'COPY' operation is not supported for this storage.");
	}

	public void hv(JJz source, JJz dest)
	{
		throw new WSG("The 'MOVE' operation is not supported for this storage.");
	}

	/// <summary>
	/// Uploads the stream to the remote file, creating the missing folders first.
	/// </summary>
	public void hD(JJz resource, JWl dataStream)
	{
		try
		{
			string path = resource.g();
			// Parent folders are created before the upload, since the server does not create them.
			createDirectories(JIt.o(path, 0, Math.Max(0, path.LastIndexOf("/"))));
			ftp.kA(toRemotePath(resource));
			ftp.zA(dataStream);
			ftp.nX();
		}
		catch (System.Exception e)
		{
			JKW.p(propertyBag.J(), e);
			throw new WSG(WnC.vp(e));
		}
	}

	/// <summary>
	/// called when the deletion, uploading or downloading completed.
	/// </summary>
	public void UL()
	{
		if (sharedMem != null)
		{
			sharedMem.w();
		}
		ftp.Dispose();
	}

	/// <summary>
	/// Gets the storage types served by this source.
	/// </summary>
	public static JJv[] getAuthTypes()
	{
		return new JJv[] {JJv.FTP, JJv.FTPS};
	}

	private string toRemotePath(JJz resource)
	{
		string path = resource.g();
		if (!WnC.mU(path) && !path.StartsWith("/"))
		{
			path = "/" + path;
		}
		return path;
	}

	private string toAbsolutePath(string path)
	{
		if (path.StartsWith("/"))
		{
			return path;
		}
		string current = ftp.g();
		current = !WnC.mU(current) ? current : "/";
		current = (current.StartsWith("/") ? "" : "/") + current + (current.EndsWith("/") ? "" : "/");
		return current + path;
	}

	private bool exists(string path)
	{
		string currentPath = ftp.g();
		string currentFile = ftp.w();
		bool found = false;
		try
		{
			path = toAbsolutePath(path);
			int slash = path.LastIndexOf("/");
			JJz parent = new JJz(JJv.FTP, JIt.o(path, 0, slash));
			ftp.kA("");
			JJy listing = listDirectory(parent, true);
			string name = JIt.K(path, slash + 1);
			// An empty name means the path is a folder ending in '/', which is taken to exist once
			// its listing succeeds.
			if (WnC.mU(name))
			{
				found = true;
			}
			else
			{
				using (JIK<JJz> it = listing.J())
				{
					while (it.MoveNext())
					{
						if (WnC.Ep(it.get_Current().J(), name))
						{
							found = true;
							break;
						}
					}
				}
			}
		}
		catch (IDH)
		{
		}
		finally
		{
			// The working folder and file are restored even if the lookup failed, since the
			// listing changes them.
			ftp.kR(!WnC.mU(currentPath) ? currentPath : "/");
			ftp.kA(!WnC.mU(currentFile) ? currentFile : "");
		}
		return found;
	}

	private void createDirectories(string path)
	{
		path = toAbsolutePath(path);
		string folder = (path.StartsWith("/") ? "" : "/") + path + (path.EndsWith("/") ? "" : "/");
		string existing = findExistingParent(folder);
		if (!WnC.mU(existing))
		{
			// Only the missing tail below the existing folder is created, one level at a time.
			folder = WnC.iQ(folder, existing, "");
			if (WnC.mU(folder))
			{
				return;
			}
		}
		string[] parts = WnC.iD(folder, true, "/");
		JWR builder = new JWR(existing);
		foreach (string part in parts)
		{
			string dir = builder.zj("/").zj(part).ToString();
			ftp.K(dir);
		}
	}

	private string findExistingParent(string path)
	{
		int length = path.Length;
		int slash;
		do
		{
			// Walks up one folder at a time, trimming at the last '/', until an existing folder is
			// found; "" means none, including the root.
			path = JIt.o(path, 0, length);
			if (exists(WnC.mU(path) ? "/" : path))
			{
				return path;
			}
			slash = path.LastIndexOf("/");
			length = slash;
		} while (slash != -1);
		return "";
	}
}

/// <summary>
/// Uploads a file to Google Cloud Storage through a resumable session, in chunks.
/// </summary>
internal sealed class GCloudMultiChunkUploadManager
{
	private readonly JKI propertyBag;
	public GCloudMultiChunkUploadManager(JKI prePropertyBag)
	{
		propertyBag = prePropertyBag;
	}
	public void execute(string bucket, string path, JWl inputStream, Jlz uploadOptions)
	{
		int bufferSize = getChunkSize();
		string uploadLink = createSession(bucket, path, uploadOptions);
		// A chunk size of -1 uploads the whole stream in one request; its range is "bytes
		// 0-(n-1)/n".
		if (bufferSize == -1)
		{
			byte[] content = WnC.t(inputStream);
			uploadContent(uploadLink, content, "bytes 0-" + (content.Length - 1) + "/" + content.Length);
		}
		else
		{
			try
			{
				long sessionFileSize = 0;
				byte[] byteArray = new byte[bufferSize];
				int bytesRead = inputStream.y(byteArray, 0, bufferSize);
				while ((bytesRead > 0))
				{
					// A short read is copied into a right-sized array so no trailing unused bytes
					// are uploaded.
					if (bytesRead != bufferSize)
					{
						WSB x = new WSB();
						x.c(byteArray, 0, bytesRead);
						byteArray = x.J();
					}
					string bytesFrom = WnC.ms(sessionFileSize);
					sessionFileSize += bytesRead;
					string bytesTo = WnC.ms(sessionFileSize - 1);
					byte[] bufferCopy = new byte[bufferSize];
					// The next chunk is read before this one is sent, so the loop knows whether
					// the current chunk is the last.
					bytesRead = inputStream.y(bufferCopy, 0, bufferSize);
					string rangeTotal = bytesRead <= 0 ? WnC.ms(sessionFileSize) : "*";
					string contentRange = "bytes " + bytesFrom + "-" + bytesTo + "/" + rangeTotal;
					uploadContent(uploadLink, byteArray, contentRange);
					byteArray = bufferCopy;
				}
			}
			catch (System.IO.IOException e)
			{
				JKW.p(propertyBag.J(), e);
				throw new IDH(nameof(GCloudMultiChunkUploadManager), WnC.vp(e));
			}
		}
	}

	private int getChunkSize()
	{
		int size = WnC.EC(propertyBag.zD("ChunkSize"), WnC.EC(this.propertyBag.zb("ChunkSize"), 8));
		int bufferSize;
		if (size == -1)
		{
			bufferSize = -1;
		}
		else
		{
			// ChunkSize is in MiB (default 8, so 8388608 bytes); a non-empty ChunkSizeB overrides
			// it with an exact byte count, even when ChunkSize is -1.
			bufferSize = size * 1024 * 1024;
		}
		if (!WnC.mU(this.propertyBag.zD("ChunkSizeB")))
		{
			bufferSize = int.Parse(this.propertyBag.zD("ChunkSizeB"));
		}
		return bufferSize;
	}
	/// <summary>
	/// https://cloud.google.com/storage/docs/json_api/v1/how-tos/resumable-upload
	///  
	/// </summary>
	/// <param name="uploadLink"></param>
	/// <param name="content"></param>
	/// <param name="contentRange"></param>
	private void uploadContent(string uploadLink, byte[] content, string contentRange)
	{
		WBS httpRequest = new WBS(propertyBag.u());
		httpRequest.mu(uploadLink);
		httpRequest.N("Bearer " + propertyBag.zD("token"));
		httpRequest.g("Content-Range", contentRange);
		httpRequest.Fc("application/octet-stream");
		WQv connection = new WQv(httpRequest);
		connection.J(content);
		try
		{
			connection.K();
		}
		catch (System.Exception e)
		{
			// A 308 reply means the service accepted the chunk and expects more, so it is not
			// treated as an error.
			if (!WnC.iG(WnC.vp(e), "308 Resume Incomplete", true))
			{
				throw new WSG(e);
			}
		}
		finally
		{
			connection.S();
		}
	}

	/// <summary>
	/// https://cloud.google.com/storage/docs/json_api/v1/how-tos/resumable-upload
	///  
	/// </summary>
	/// <param name="bucket"></param>
	/// <param name="path"></param>
	/// <param name="uploadOptions"></param>
	/// <returns>The upload link of the session.</returns>
	private string createSession(string bucket, string path, Jlz uploadOptions)
	{
		WBS httpRequest = new WBS(propertyBag.u());
		httpRequest.N("Bearer " + propertyBag.zD("token"));
		httpRequest.mu("https://storage.googleapis.com/upload/storage/v1/b/" + WnC.mE(bucket) + "/o?uploadType=resumable&name=" + WnC.mE(path));
		httpRequest.Fc("application/json");
		WQv connection = new WQv(httpRequest);
		try
		{
			WDm req = new WDm();
			req.J(false);
			req.M("/json/temporaryHold", "false", WDC<WDK>.I);
			req.M("/json/eventBasedHold", "false", WDC<WDK>.I);
			JlP keySet = WnC.oL(uploadOptions);
			while (keySet.PmQ())
			{
				string prop = (string)keySet.PmP();
				// Only option names listed in UPLOAD_PROPS are copied into the object metadata;
				// empty values are skipped.
				if (WnC.iw(UPLOAD_PROPS, prop, false))
				{
					string metaVal = (string)uploadOptions.J(prop);
					if (!WnC.mU(metaVal))
					{
						req.M("/json/" + prop, metaVal, WDC<WDK>.P);
					}
				}
			}
			connection.K(req.ToString());
			connection.J();
			// The session URI returned in the location header is where every chunk must be sent.
			return connection.H().J("location").ToString();
		}
		finally
		{
			connection.S();
		}
	}
	private static readonly string[] UPLOAD_PROPS = new string[] {"contentType"};
}

/// <summary>
/// Source which reads and writes objects in a Google Cloud Storage bucket.
/// </summary>
internal class GCloudDirectory : JJQ, WzU
{
	private readonly JKI propertyBag;
	private readonly JKR sharedMem;
	private readonly string bucket;
	private WQv connection;
	public GCloudDirectory(JKI bag, JKR preResource)
	{
		propertyBag = bag;
		sharedMem = preResource;
		bucket = bag.zT("BucketName");
		WnC.iB(propertyBag.u(), new string[] {"/json/error/message"}, new string[] {"/json/error/code"});
	}

	/// <summary>
	/// called when starting the download.
	/// </summary>
	/// <param name="resource"></param>
	public void zW(JJz resource)
	{
		string bucketObject = "https://storage.googleapis.com/storage/v1/b/" + WnC.mE(bucket) + "/o/" + WnC.mE(resource.g()) + "?alt=media";

		WBS httpRequest = new WBS(propertyBag.u());
		connection = new WQv(httpRequest);
		httpRequest.N("Bearer " + propertyBag.zD("token"));
		httpRequest.mr(10000000);
		httpRequest.mu(bucketObject);
		connection.x(sharedMem);
		connection.a();
	}

	/// <summary>
	/// Get all the entities one-by-one from current path.
	/// </summary>
	/// <param name="resource"></param>
	public JJy zh(JJz resource)
	{
		string path = resource.g();
		// A trailing '/' is added so the prefix matches only objects inside the folder, not
		// siblings sharing the name's start.
		if (path.Length > 0 && !path.EndsWith("/"))
		{
			path += "/";
		}
		string myPath = path;
		GCloudDirectory.RowsProcessor cache = new GCloudDirectory.RowsProcessor(propertyBag);
		string pageToken = null;
		do
		{
			JIa<WnJ> queryParams = new JIa<WnJ>();
			queryParams.Add(new WnJ("prettyPrint", "false"));
			queryParams.Add(new WnJ("fields", "items(name,updated,timeCreated),nextPageToken"));
			queryParams.Add(new WnJ("project", propertyBag.zD("ProjectId")));
			if (!WnC.mU(myPath))
			{
				queryParams.Add(new WnJ("prefix", myPath));
			}
			if (pageToken != null)
			{
				queryParams.Add(new WnJ("pageToken", pageToken));
			}
			string url = "https://storage.googleapis.com/storage/v1/b/" + WnC.mE(bucket) + "/o" + Wfy.K(queryParams);
			pageToken = populateCache(propertyBag, url, "/json/items", cache);
		} while (!WnC.mU(pageToken));
		return cache.getListing();
	}
	/// <summary>
	/// Close the downloads.
	/// </summary>
	public void PmC()
	{
		if (sharedMem != null)
		{
			sharedMem.t();
		}
		if (connection != null)
		{
			connection.l();
		}
	}

	/// <summary>
	/// This function is used to delete the files from the directory.
	///  This will return true or fail.
	/// </summary>
	/// <param name="resource"></param>
	/// <returns></returns>
	public bool zL(JJz resource)
	{
		try
		{
			string deleteObject = "https://storage.googleapis.com/storage/v1/b/" + WnC.mE(bucket) + "/o/" + WnC.mE(resource.g()) + "?project=" + propertyBag.zD("ProjectId");

			WBS httpRequest = new WBS(propertyBag.u());
			connection = new WQv(httpRequest);
			httpRequest.N("Bearer " + propertyBag.zD("token"));
			httpRequest.mu(deleteObject);
			connection.y();
			return JKW.B(connection.t());
		}
		catch (System.Exception e)
		{
			JKW.p(propertyBag.J(), e);
			return false;
		}
	}

	/// <summary>
	/// This method copies the remote file, or every file of a folder, into the destination folder.
	/// </summary>
	/// <param name="source"></param>
	/// <param name="dest"></param>
	public void hU(JJz source, JJz dest)
	{
		if (source.w())
		{
			if (dest.a())
			{
				throw new WSG("[GCloud Storage][COPY] The " + dest.g() + " destination path must point to a folder.");
			}

			JJy listings = zh(source);
			string srcPath = source.g();
			string destPath = WnC.ir(dest.g() + "/" + source.J() + "/", "\\/+", "/");

			using (JIK<JJz> it = listings.J())
			{
				while (it.MoveNext())
				{
					JJz r = it.get_Current();
					// Only file entries are copied; folder markers are skipped.
					if (r.a())
					{
						// The part of each listed path below the source folder is kept, so the
						// tree shape is rebuilt under dest/sourceName/.
						string relativePath = JIt.K(r.g(), srcPath.Length);
						string destinationPath = WnC.ir(destPath + relativePath, "\\/+", "/");
						copyResource(r, new JJz(JJv.GCLOUD_STORAGE, destinationPath, r.J(), true));
					}
				}
			}
		}
		else
		{
			copyResource(source, new JJz(JJv.GCLOUD_STORAGE, WnC.ir(dest.g() + "/" + source.J(), "\\/+", "/"), source.J(), true));
		}
	}

	/// <summary>
	/// The move operation is not supported for this storage.
	/// </summary>
	/// <param name="source"></param>
	/// <param name="dest"></param>
	public void hv(JJz source, JJz dest)
	{
		throw new WSG("The 'MOVE' operation is not supported for this storage.");
	}

	/// <summary>
	/// This method will create a new file on the server, and populate it
	/// using data from the specified stream.
	/// </summary>
	public void hD(JJz resource, JWl dataStream)
	{
		(new GCloudMultiChunkUploadManager(propertyBag)).execute(bucket, resource.g(), dataStream, resource.q());
	}
	/// <summary>
	/// called when the deletion, uploading or downloading completed.
	/// </summary>
	public void UL()
	{
		if (sharedMem != null)
		{
			sharedMem.w();
		}
		if (connection != null)
		{
			connection.S();
		}
	}

	public static JJv[] getAuthTypes()
	{
		return new JJv[] {JJv.GCLOUD_STORAGE};
	}
	private void copyResource(JJz source, JJz destination)
	{
		string copyFile = "https://storage.googleapis.com/storage/v1/b/" + WnC.mE(bucket) + "/o/" + WnC.mE(source.g()) + "/rewriteTo/b/" + WnC.mE(bucket) + "/o/" + WnC.mE(destination.g()) + "?project=" + propertyBag.zD("ProjectId");

		WBS httpRequest = new WBS(propertyBag.u());
		connection = new WQv(httpRequest);
		httpRequest.N("Bearer " + propertyBag.zD("token"));
		httpRequest.Fc("application/json");
		WDm jDoc = new WDm();
		jDoc.M("/json/temporaryHold", "false", WDC<WDK>.I);
		jDoc.M("/json/eventBasedHold", "false", WDC<WDK>.I);
		connection.K(jDoc.ToString());
		string rewriteToken = null;
		bool done;
		do
		{
			string url = copyFile;
			if (!WnC.mU(rewriteToken))
			{
				url = copyFile + "&rewriteToken=" + WnC.mF(rewriteToken);
			}
			httpRequest.mu(url);
			string jsonResp = (new WBX()).r(connection);
			IBS jsonParser = new IBS();
			jsonParser.V(true);
			jsonParser.a(jsonResp);
			jsonParser.c();
			jsonParser.N("/json/done");
			done = WnC.Ef(WnC.Cf(jsonParser.V(), true), false);
			if (jsonParser.Z("/json/rewriteToken"))
			{
				jsonParser.N("/json/rewriteToken");
				rewriteToken = WnC.Cf(jsonParser.V(), true);
			}
		} while (!done);
	}
	/// <summary>
	/// Populates the cache with the data.
	/// </summary>
	/// <param name="prop"></param>
	/// <param name="url"></param>
	/// <param name="itemsPath"></param>
	/// <param name="cache"></param>
	/// <returns>The next page token.</returns>
	private static string populateCache(JKI prop, string url, string itemsPath, WBz cache)
	{
		WBS httpRequest = new WBS(prop.u());
		httpRequest.mu(url);
		httpRequest.N("Bearer " + prop.u().nk("token"));
		httpRequest.d("application/json");
		httpRequest.Fc("application/json");
		WBX mgr = new WBX();
		string resp = mgr.c(new WQv(httpRequest), "GET");
		WDy svcDocParser = new WDy(prop.B());
		svcDocParser.y("/json/nextPageToken");
		svcDocParser.e(false);
		svcDocParser.V(itemsPath);
		svcDocParser.o(cache);
		svcDocParser.i(resp);
		return svcDocParser.N();
	}

	/// <summary>
	/// Invoked in-build by the serviceDocParser.
	/// 
	/// </summary>
	private sealed class RowsProcessor : WBz
	{
		private readonly JJy listings;
		public RowsProcessor(JKI p)
		{
			listings = JKW.J(p);
		}

		/// <summary>
		/// Callback method invoked for each item that has been parsed
		/// based on the JSON paths specified; adds it to the listing.
		/// </summary>
		public void UG(IDn node)
		{
			IDt row = node.nW();
			string path = row.nk("name");
			int last = path.LastIndexOf("/");
			// Names ending in '/' are folder markers and are listed as not-a-file.
			bool @is = !path.EndsWith("/");
			string name = (last != -1) ? JIt.K(path, last + 1) : path;
			long timestamp = WnC.mU(row.nk("updated")) ? -1L : WSy.e(row.nk("updated")).nB();
			long created = WnC.mU(row.nk("timeCreated")) ? -1L : WSy.e(row.nk("timeCreated")).nB();
			listings.Add(new JJz(JJv.GCLOUD_STORAGE, path, name, @is, timestamp, created));
		}
		public JJy getListing()
		{
			return listings;
		}
	}
}
}
