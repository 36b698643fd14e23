/*
 * Storage over Graph drive endpoints, with a Bearer token taken from the connection. A path
 * starting with "SharedWithMe/" loses that segment, and its drive id is looked up among the items
 * shared with the user. BuildItemUrl then addresses the item by drive id plus item id, by drive id
 * plus path, or through the default drive. Listings follow nextLink pages through FetchPage, and
 * ItemPageProvider turns each row into a node. _request keeps the latest request for PmC and UL,
 * and upload throws.
 */
using EvdeFen.Sql;
namespace EvdeFen.Excel {
	class JJX :JJQ, WzU
	{
		private static readonly string ONEDRIVE_SERVICE_URI = "https://graph.microsoft.com/v1.0/me/drive/";

		readonly JKI _conn;

		readonly JKR _callback;

		WQv _request;

		public JJX(JKI conn, JKR callback)
		{
			_conn = conn;
			this._callback = callback;
			if (_conn != null) {
				// Hands the JSON paths of the error message and error code to WnC.iB before any
				// request is made.
				WnC.iB(_conn.u(), new [] {"/json/error/message"}, new [] {"/json/error/code"});
			}
		}

		public void zW(JJz node)
		{
			// Resolving first gives a shared path its drive id before the URL is built.
			node = this.ResolveSharedNode(node);

			WBS request = new WBS(_conn.u());
			_request = new WQv(request);
			request.N("Bearer " + _conn.zD("token"));
			request.mr(10000000);
			request.mu(BuildItemUrl(node) + "/content");
			_request.x(_callback);
			_request.a();
		}

		public JJy zh(JJz node)
		{
			JJy nodes = JKW.J(_conn);

			// The SharedWithMe root lists only shared items. An empty path lists the shared items
			// and then also the children of the default drive root, because it falls through to
			// ListChildren.
			if (WnC.Ep(node.g(),"SharedWithMe") || WnC.Ep(node.g(),"SharedWithMe/")) {
				nodes.w(ListSharedItems());
			} else {
				if (WnC.mU(node.g())) {
					nodes.w(ListSharedItems());
				} else if (node.g().StartsWith("SharedWithMe/") && WnC.mU(node.u("DriveId"))) {
					node = new JJz(JJv.OneDrive,RemoveFirstSegment(node.g()));

					string sharedResourceDriveId = FindSharedDriveId(node);

					node.u("DriveId",sharedResourceDriveId);
					node.u("IsSharedResource","true");

					if (WnC.mU(sharedResourceDriveId)) {
						return JKW.J(_conn);
					}

					node.u("DriveId",sharedResourceDriveId);
					node.u("IsSharedResource","true");
				}

				nodes.w(ListChildren(node));
			}

			return nodes;
		}

		public void PmC()
		{
			if (this._callback != null) {
				this._callback.t();
			}
			if (_request != null) {
				_request.l();
			}
		}

		public bool zL(JJz node)
		{
			try {
				node = this.ResolveSharedNode(node);

				WBS request = new WBS(_conn.u());
				request.N("Bearer " + _conn.zD("token"));
				request.mu(BuildItemUrl(node));
				_request = new WQv(request);
				_request.y();

				// The result comes from JKW.B(_request.t()); any exception is logged and gives
				// false.
				return JKW.B(_request.t());
			} catch (System.Exception ex) {
				JKW.p(_conn.J(), ex);
				return false;
			}
		}

		public void hU(JJz node,JJz newNode)
		{
			WBS request = new WBS(_conn.u());
			request.N("Bearer " + _conn.zD("token"));
			request.mu(BuildItemUrl(node) + "/copy");
			request.Fc("application/json");
			WDm builder = new WDm();
			// An empty target path becomes "/", and the item keeps its source name from node.J().
			// Copy and move differ only in the "/copy" suffix and in the final call, J() versus
			// B().
			builder.M("/json/parentReference/path", WnC.mU(newNode.g()) ? "/" : newNode.g(), WDC<WDK>.P);
			builder.M("/json/name", node.J(), WDC<WDK>.P);
			_request = new WQv(request);
			_request.K(builder.ToString());
			_request.J();
		}

		public void hv(JJz node,JJz newNode)
		{
			WBS request = new WBS(_conn.u());
			request.N("Bearer " + _conn.zD("token"));
			request.mu(BuildItemUrl(node));
			request.Fc("application/json");
			WDm builder = new WDm();
			builder.M("/json/parentReference/path", WnC.mU(newNode.g()) ? "/" : newNode.g(), WDC<WDK>.P);
			builder.M("/json/name", node.J(), WDC<WDK>.P);
			_request = new WQv(request);
			_request.K(builder.ToString());
			_request.B();
		}

		public void hD(JJz node,JWl stream)
		{
			throw new WSG("The 'UPLOAD' operation is not supported for this storage.");
		}

		public void UL()
		{
			if (this._callback != null) {
				this._callback.w();
			}
			if (_request != null) {
				_request.S();
			}
		}

		public static JJv[] o()
		{
			return new JJv[] {JJv.OneDrive};
		}

		JJz ResolveSharedNode(JJz node)
		{
			// Unlike zh, this throws WSG when the shared drive id cannot be found.
			if (node.g().StartsWith("SharedWithMe/") && WnC.mU(node.u("DriveId"))) {
				node = new JJz(JJv.OneDrive,this.RemoveFirstSegment(node.g()));
				string sharedResourceDriveId = this.FindSharedDriveId(node);

				if (WnC.mU(sharedResourceDriveId)) {
					throw new WSG("Unable to find the drive ID of the shared resource: " + node.g());
				}

				node.u("DriveId",sharedResourceDriveId);
			}

			return node;
		}

		JIa<JJz> ListChildren(JJz node)
		{
			string url = BuildItemUrl(node) + "/children";

			// Children are marked as shared when the parent node carries IsSharedResource.
			ItemPageProvider listPageProvider = new ItemPageProvider(WnC.Ef(node.u("IsSharedResource"),false),node.g());
			string nextPageUrl = url;

			// The first URL is always fetched; each call returns the next page URL, and an empty
			// value ends the loop.
			while (!WnC.mU(nextPageUrl)) {
				nextPageUrl = FetchPage(_conn,nextPageUrl,"/json/value",listPageProvider);
			}

			return listPageProvider.o();
		}

		JIa<JJz> ListSharedItems()
		{
			string url = ONEDRIVE_SERVICE_URI + "sharedWithMe";
			ItemPageProvider listPageProvider = new ItemPageProvider(true,null);
			string nextPageUrl = url;

			while (!WnC.mU(nextPageUrl)) {
				nextPageUrl = FetchPage(_conn,nextPageUrl,"/json/value",listPageProvider);
			}

			return listPageProvider.o();
		}

		string FindSharedDriveId(JJz node)
		{
			// Only the first path segment is compared with WnC.Ep against the shared item names.
			// The first match wins, and null means no match.
			string nodeName = WnC.CH(node.g(),"/")[0];
			JIa<JJz> allsharedResources = ListSharedItems();
			string driveId = null;
			using (JIK<JJz> enum1 = allsharedResources.J()) {
				while (enum1.MoveNext()) {
					JJz jJz = enum1.get_Current();
					if (WnC.Ep(jJz.J(), nodeName)) {
						driveId = jJz.u("DriveId");
						break;
					}
				}
			}

			return driveId;
		}

		static string FetchPage(JKI conn, string url, string pagingResponsePath, WBz listPageProvider)
		{
			WBS request = new WBS(conn.u());
			request.mu(url);
			request.N("Bearer " + conn.u().nk("token"));
			request.d("application/json");
			request.Fc("application/json");
			string responseStr = new WBX().c(new WQv(request), "GET");
			WDy seeker = new WDy(conn.B());
			// The response is parsed with the nextLink location and the row path, and rows go to
			// listPageProvider; seeker.N() is then returned as the next page URL.
			seeker.y("/json/[@odata.nextLink]");
			seeker.e(false);
			seeker.V(pagingResponsePath);
			seeker.o(listPageProvider);
			seeker.i(responseStr);
			return seeker.N();
		}

		static string BuildItemUrl(JJz node)
		{
			string url;
			string path = node.g();
			// The drive id plus item id gives ".../drives/{d}/items/{r}". A drive id alone gives
			// ".../drives/{d}/root:...:" or ".../root". With neither, a message is logged and the
			// default drive URI is used.
			if (!WnC.mU(node.u("DriveId")) && !WnC.mU(node.u("ResourceId"))) {
				url = "https://graph.microsoft.com/v1.0/drives/" + node.u("DriveId") + "/items/" + node.u("ResourceId");
			} else if (!WnC.mU(node.u("DriveId"))) {
				url = "https://graph.microsoft.com/v1.0/drives/" + node.u("DriveId") + "/" + (!WnC.mU(path) ? BuildRootPath(path) + ":" : "root");
			} else {
				JKI.Pmm("OneDriveStorageSource.DRIVE_ID_EXTRA_INFO or/and OneDriveStorageSource.RESOURCE_ID_EXTRA_INFO is missing. Ensure that you are using StorageNode(Storage storageSourceType, String absolutePath, Hashtable extraInfo) as the StorageNode's constructor");
				url = ONEDRIVE_SERVICE_URI + (!WnC.mU(path) ? BuildRootPath(path) + ":" : "root");
			}

			return url;
		}

		static string BuildRootPath(string relative)
		{
			// The path is lowercased and empty segments are dropped: "Docs//Sub" yields "root:",
			// then "/" + mx("docs"), then "/" + mx("sub").
			JWR url = new JWR().zj("root:");
			foreach (string part in WnC.CH(relative.ToLower(),"/")) {
				if (!WnC.mU(part)) {
					url.zj("/").zj(WnC.mx(part));
				}
			}
			return url.ToString();
		}

		string RemoveFirstSegment(string path)
		{
			return JIt.K(path,path.IndexOf("/") + 1);
		}

		sealed class ItemPageProvider :WBz
		{
			readonly bool _isShared;

			readonly JIa<JJz> _nodes = new JIa<JJz>();

			string _path;

			public ItemPageProvider(bool isShared,string path)
			{
				this._isShared = isShared;
				// A null path becomes "/", and "/" means names are not prefixed in fileHierarchy.
				this._path = WnC.Es(path,"");
				if (!_path.EndsWith("/")) {
					_path += "/";
				}
			}

			public void UG(IDn channel)
			{
				IDt row = channel.nW();
				string fileName = row.nk("name");
				// The drive id comes from parentReference.driveId, and
				// remoteItem.parentReference.driveId is used when the first is empty.
				string driveId = WnC.Es(row.nk("parentReference.driveId"),row.nk("remoteItem.parentReference.driveId"));
				string fileHierarchy = !WnC.Ep(_path, "/") ? _path + fileName : fileName;
				// An item counts as a folder when folder.childCount is present.
				bool isDir = !WnC.mU(row.nk("folder.childCount"));

				// Only shared folders get the "SharedWithMe/" prefix; shared files keep the plain
				// path.
				if (this._isShared && isDir) {
					fileHierarchy = "SharedWithMe/" + fileHierarchy;
				}

				long lastModified = !WnC.mU(row.nk("lastModifiedDateTime")) ? WSy.e(row.nk("lastModifiedDateTime")).nB() : -1;
				long created = !WnC.mU(row.nk("createdDateTime")) ? WSy.e(row.nk("createdDateTime")).nB() : -1;
				JJz node = new JJz(JJv.OneDrive,fileHierarchy,fileName,isDir,lastModified,created);
				node.u("DriveId",driveId);
				node.u("ResourceId",row.nk("Id"));

				if (this._isShared) {
					node.u("IsSharedResource","true");
				}

				_nodes.Add(node);
			}

			public JIa<JJz> o()
			{
				return _nodes;
			}
		}
	}
}
