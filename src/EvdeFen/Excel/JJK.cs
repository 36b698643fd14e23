/*
 * Read-only storage for a bucket whose URIs come from IEv.y. The constructor reads keys, region
 * and bucket from the connection, then picks OAuth or HMAC and fails early when required values
 * are missing. zh pages a list-type=2 query through the channel, with ListPageProvider collecting
 * nodes and holding the next continuation token. zW sends one request with the callback through
 * SendRequest. Delete, copy, move and upload throw, and _request keeps the latest download so PmC
 * and UL can reach it.
 */
using EvdeFen.Sql;
namespace EvdeFen.Excel {
	sealed class JJK :JJQ, WzU
	{
		readonly JKI _conn;

		readonly JKR _callback;

		readonly string _accessKey;

		readonly string _secretKey;

		readonly string _region;

		readonly IDn _channel;

		readonly string _bucketName;

		WQv _request;

		readonly AuthScheme _authType;

		internal JJK(JKI conn, JKR callback)
		{
			_callback = callback;
			_conn = conn;
			_channel = conn.B();
			_accessKey = _conn.zb("AccessKey");
			_secretKey = _conn.zb("SecretKey");
			_region = _conn.zb("Region");
			_bucketName = _conn.zT("BucketName");
			// This must run last because it checks _region, _accessKey and _secretKey, which are
			// set just above.
			_authType = ResolveAuthScheme();
		}

		internal enum AuthScheme {
			OAuth,
			HMAC
		}

		public static JJv[] M()
		{
			return new JJv[] {JJv.BlobStorage};
		}

		public void zW(JJz node)
		{
			string uri = IEv.y(_region, _bucketName, node.g(), "");
			SendRequest(_authType,uri,_callback);
		}

		public JJy zh(JJz node)
		{
			IDt nvp = _channel.nL();
			WnC.LX(_conn.u(), nvp, false);
			ListPageProvider pageProvider = new ListPageProvider(JKW.J(_conn));
			string path = node.g();
			bool hasPath = !WnC.mU(path);
			if (hasPath && !path.EndsWith("/")) {
				path += "/";
			}
			// The token starts as null, so the first page carries no continuation-token, and the
			// loop stops when the provider has none.
			string continuationToken = null;

			do {
				JIa<WnJ> query = new JIa<WnJ>();
				query.Add(new WnJ("list-type", "2"));

				if (hasPath) {
					query.Add(new WnJ("prefix", path));
				}

				if (!WnC.mU(continuationToken)) {
					query.Add(new WnJ("continuation-token", continuationToken));
				}

				string uri = IEv.y(_region, _bucketName, "", Wfy.N(query, true));
				nvp.CR("url", uri);
				nvp.CR("disablePageProvider", "true");

				// HMAC credentials are set on the channel values for every page; OAuth adds
				// nothing here.
				if (_authType.Equals(AuthScheme.HMAC)) {
					nvp.CR("AccessKey", _accessKey);
					nvp.CR("SecretKey", _secretKey);
					nvp.CR("Region", _region);
				}

				_channel.XI(new IEt(), nvp, pageProvider);

				// u() hands out the token once and then clears it, so a page with no rows leaves
				// null and ends the loop.
				continuationToken = pageProvider.u();
			} while (!WnC.mU(continuationToken));

			return pageProvider.o();
		}

		public void PmC()
		{
			if (_callback != null) {
				_callback.t();
			}
			if (_request != null) {
				_request.l();
			}
		}

		public bool zL(JJz node)
		{
			throw new WSG("The 'DELETE' operation is not supported for this storage.");
		}

		public void hU(JJz node,JJz newNode)
		{
			throw new WSG("The 'COPY' operation is not supported for this storage.");
		}

		public void hv(JJz node,JJz newNode)
		{
			throw new WSG("The 'MOVE' operation is not supported for this storage.");
		}

		public void hD(JJz node,JWl stream)
		{
			throw new WSG("The 'UPLOAD' operation is not supported for this storage.");
		}

		public void UL()
		{
			if (_callback != null) {
				_callback.w();
			}
			if (_request != null) {
				_request.S();
			}
		}

		void SendRequest(AuthScheme authType,string uri,JKR callback)
		{
			WBS request = new WBS(_conn.u());
			request.d("application/json");
			JIR<string,string[]> errorPaths = new JIR<string,string[]>();
			errorPaths.hn("errormessagepath", new [] {"/json/message"});
			errorPaths.hn("errorcodepath", new [] {"/json/code"});
			request.Fu(errorPaths);
			request.mu(uri);

			// HMAC requests are signed by IEv.g with the keys and region, while OAuth requests get
			// a Bearer header from the "token" property.
			if (authType.Equals(AuthScheme.HMAC)) {
				IEv.g(request, uri, _accessKey, _secretKey, _region);
			} else if (authType.Equals(AuthScheme.OAuth)) {
				request.N("Bearer " + _conn.zD("token"));
			}

			_request = new WQv(request);
			try {
				if (callback != null) {
					_request.x(callback);
				}
				_request.a();
			} finally {
				// S() runs even if a() throws; _request stays assigned, so a later PmC or UL still
				// acts on it.
				_request.S();
			}
		}

		AuthScheme ResolveAuthScheme()
		{
			// A region is required for both schemes.
			if (WnC.mU(_region)) {
				throw new IDH("500", "A region could not be resolved for this bucket.");
			}

			// Any scheme value other than OAUTH or HMAC throws.
			if (WnC.Ep(_conn.zb(""), "OAUTH")) {
				if (WnC.mU(_conn.zD("token"))) {
					throw new IDH("500", "Access Token is null.");
				}
				return AuthScheme.OAuth;
			} else if (WnC.Ep(_conn.zb(""), "HMAC")) {
				if (WnC.mU(_accessKey)) {
					throw IUy.M("500", "An Access Key must be specified.");
				}
				if (WnC.mU(_secretKey)) {
					throw IUy.M("500", "A Secret Key must be specified.");
				}
				return AuthScheme.HMAC;
			} else {
				throw new IDH("500", "Please select an auth scheme in order to authenticate. Check documentation for more info.");
			}
		}

		sealed class ListPageProvider :IDy
		{
			readonly JJy _results;

			string _nextToken;

			public ListPageProvider(JJy results)
			{
				_results = results;
			}

			/// <summary>
			/// Runs once per row. Every row becomes a node with true as its fourth argument and the
			/// text after the last slash as its name, so "dir/sub/file.csv" gives "file.csv". Each
			/// row overwrites _nextToken, so the last row's rows@next value is the one used.
			/// </summary>
			public void nP(IDt rowChannel)
			{
				long lastModified = -1;
				try {
					lastModified = WSy.e(rowChannel.nk("lastmodified")).nB();
				} catch (System.Exception) {
					// ignore conversion to date time error
				}

				string fileName = rowChannel.nk("key");
				string path = fileName.LastIndexOf("/") != -1 ? JIt.K(fileName, fileName.LastIndexOf("/") + 1) : fileName;
				JJz node = new JJz(JJv.BlobStorage,fileName,path,true,lastModified);
				_nextToken = rowChannel.nk("rows@next");
				_results.Add(node);
			}

			public JJy o()
			{
				return _results;
			}

			public string u()
			{
				string token = _nextToken;
				_nextToken = null;
				return token;
			}
		}
	}
}
