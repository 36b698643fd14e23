/*
 * Sets up a storage client from the connection. ConfigureServiceProvider picks the provider code
 * and endpoint by storage type, and fixed settings follow. Every connection key that
 * IsForwardedKey accepts is then passed through as a raw setting. Credentials, the bucket and the
 * optional Region, SessionToken and UseVirtualHosting come last. Once a() attaches a callback,
 * certificate and log events go to it; otherwise they fall back to WBm.S and the Logfile.
 */
using System;
namespace EvdeFen.Excel {
	class JJn :IBo, JaS.Eu, JaS.Ev, JaS.Eq, JaS.Ec
	{
		readonly string _serverCert;

		readonly string _logfile;

		IBP _callback;

		readonly JKI _conn;

		readonly JIa<string> _extensionMap;

		public JJn(JKI conn)
		{
			_conn = conn;
			// SSLServerCert takes priority over SSLCert.
			_serverCert = WnC.Es(conn.zD("SSLServerCert"),conn.zD("SSLCert"));
			_logfile = conn.zD("Logfile");
			_extensionMap = JaS.r(conn);

			this.ConfigureServiceProvider(conn);

			string sseType = conn.K("ServerSideEncryption","");
			
			// Only "S3-Managed Keys" turns encryption on; any other value, including an empty one,
			// leaves it off.
			bool useSSE = WnC.Ep(sseType,"S3-Managed Keys");

			kW("UserAgent=EvdeFen Data Provider Engine - www.engine-vendor.example - Accepts: gzip");
			kW("FollowRedirects=1");
			kW("KeepAlive=" + WnC.mH(WnC.Ef(conn.zb("UseHTTPKeepAlive"),true)));
			//Setting SimpleUploadLimit to -1, because we determine this in the storage class.
			kW("SimpleUploadLimit=-1");
			kW("UseServerSideEncryption=" + WnC.mH(useSSE));
			
			// Each remaining connection key is passed through with its raw value from conn.g,
			// except the credential, path, URL and bucket keys excluded by IsForwardedKey.
			using (JIK<string> enum1 = conn.S().J()) {
				while (enum1.MoveNext()) {
					string key = enum1.get_Current();
					if (this.IsForwardedKey(key)) {
						kW(key + "=" + conn.g(key,""));
					}
				}
			}

			this.Wt(conn.N("Timeout",60));
			this.p(conn.zD("AccessKey"));
			this.Wa(conn.zD("SecretKey"));
			this.i(conn.zT("BucketName"));
			SetFromConnection("Region","Region");
			SetFromConnection("SecurityToken","SessionToken");
			SetFromConnection("UseVirtualHosting","UseVirtualHosting");

			if (WnC.r()) {
				WnC.Wu(conn.B(),null);
				kW("UsePlatformHTTPClient=true");
			}

			if (!WnC.mU(conn.zD("EncryptionPassword"))) {
				this.M(conn.zD("EncryptionPassword"));
			}

			IUP.u(conn.B(),this);
			JaS.w(this,conn);
			JaS.g(this,conn);
			JaS.S(this,conn);
			JaS.K(this,conn);
		}

		public void a(object channel)
		{
			_callback = (IBP)channel;

			this.f(_callback);
		}

		public override void A(byte[] data,string businessId,string doctype,string tradingPartner,bool[] changed)
		{
			if (_callback != null) {
				_callback.PC(data, businessId, doctype, tradingPartner, changed);
			} else {
				// changed[0] is computed only when it is not already set; an IDH from the check is
				// swallowed and leaves it unchanged.
				if (!changed[0]) {
					try {
						changed[0] = WBm.S(_serverCert,_logfile,data,false);
					}
					catch (IDH)
					{
					}
				}
			}
		}

		public override void QP(int direction,String label,String message)
		{
			if (_callback != null) {
				_callback.OD(direction, label, message);
			} else {
				if (!WnC.mU(_logfile)) {
					JaS.M(_conn,_extensionMap,_logfile,direction,label,message);
				}
			}
		}

		void ConfigureServiceProvider(JKI conn)
		{
			string customEndpoint = WnC.Es(conn.zD("StorageBaseURL"),conn.zD("CustomURL"));

			if (conn.M() == JJv.AmazonS3) {
				this.WV(0);

				if (!WnC.mU(customEndpoint)) {
					kW("URL=" + customEndpoint);
				}
			} else if (conn.M() == JJv.S3Compatible) {
				this.WV(255);
				kW("URL=" + customEndpoint);
				this.Wq(customEndpoint.StartsWith("https://"));

				// This passes "True" only when no region is given, since bool.ToString gives
				// "True" or "False".
				kW("AutoDetectSigningRegion=" + (WnC.mU(conn.zb("region"))).ToString());
			} else if (conn.M() == JJv.DigitalOcean) {
				this.WV(3);
			} else if (conn.M() == JJv.Oracle) {
				this.WV(8);
				kW("OracleNamespace=" + conn.zD("OracleNamespace"));
			} else if (conn.M() == JJv.BlobStorage) {
				this.WV(7);
			}
		}

		void SetFromConnection(string key,string providerKey)
		{
			string prop = _conn.zD(key);

			if (!WnC.mU(prop)) {
				kW(providerKey + "=" + prop);
			}
		}

		bool IsForwardedKey(string key)
		{
			// Keys in this list, matched by WnC.iw with true, are never forwarded.
			return !WnC.iw(new [] {"AccessKey","SecretKey","RemotePath","User","Password","URL","BucketName","StorageBaseURL","RemoteFile"},key,true);
		}
	}
}
