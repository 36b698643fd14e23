/*
 * Storage backed by a JJn client. zW applies an optional Range and transfer settings, attaches the
 * callback and fetches the key. zh pages through a prefix listing until p() is empty. zL hands a
 * key to Wl. hD sends the stream either in one request or through the multipart JJG. Copy and move
 * throw, and UL notifies the callback and disposes the shared client.
 */
using EvdeFen.Sql;
namespace EvdeFen.Excel {
	sealed class JJE :JJQ, WzU
	{
		readonly JJn _amazonClient;

		readonly JKI _conn;

		readonly JKR _callback;

		internal JJE(JKI conn, JKR callback)
		{
			_conn = conn;
			_callback = callback;
			_amazonClient = new JJn(conn);
		}

		public void zW(JJz node)
		{
			try {
				if (WnC.r()) {
					throw new IDH("S3Storage", "The download operation is not supported for the GAE platform.");
				}

				if (!WnC.mU(_conn.zD("Range"))) {
					_amazonClient.Wx(_conn.zD("Range")); //Only set this value for downloads.
				}

				_amazonClient.kW("TransferredDataLimit=10000000");
				_amazonClient.kW("AllowTransferEventOnly=true");

				_amazonClient.a(_callback);

				string path = node.g();
				if (path != null) {
					_amazonClient.WZ(path);
				}
			}
			finally {
				// The finally resets AllowTransferEventOnly even when the download throws, so
				// later calls on the same client are not left in that mode.
				_amazonClient.kW("AllowTransferEventOnly=false");
			}
		}

		public JJy zh(JJz node)
		{
			string dirName = node.g();

			if (dirName.Length > 0 && !dirName.EndsWith("/")) {
				dirName += "/"; //Need to append '/' to get correct list.
			}

			_amazonClient.q(dirName);

			JJy nodes = JKW.J(_conn);
			// Each pass calls o() and reads f() entries; the loop repeats while p() returns a
			// non-empty value.
			do {
				_amazonClient.o();
				for (int iterator = 0;iterator < _amazonClient.f();iterator++) {
					string name = _amazonClient.d(iterator);

					// A trailing slash is trimmed before the part after the last slash is kept:
					// "a/b/" becomes "a/b", then "b". The full key from d(iterator) stays as the
					// node's path argument.
					if (name.EndsWith("/")) {
						name = JIt.o(name,0,name.Length - 1);
					}

					if (name.LastIndexOf('/') != -1) {
						name = JIt.K(name,(name.LastIndexOf('/') + 1));
					}

					// -1 marks an unknown modification time when N(iterator) is empty.
					long lastModified = !WnC.mU(_amazonClient.N(iterator)) ? WSy.e(_amazonClient.N(iterator)).nB() : -1;

					nodes.Add(new JJz(_conn.M(),_amazonClient.d(iterator),name,_amazonClient.l(iterator) != 0,lastModified));
				}
			} while (!WnC.mU(_amazonClient.p()));

			return nodes;
		}

		public void PmC()
		{
			if (_callback != null) {
				_callback.t();
			}
			_amazonClient.w();
		}

		public bool zL(JJz node)
		{
			try {
				string key = node.g();

				if (key != null) {
					_amazonClient.Wl(key);
					return true;
				}
				return false;
			}
			catch (System.Exception ex) {
				// Failures are passed to JKW.p and reported as false instead of being thrown.
				JKW.p(_conn.J(),ex);
				return false;
			}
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
			int chunkSize = WnC.EC(_conn.zD("ChunkSize"), WnC.EC(_conn.zb("ChunkSize"), 5)); // Inline storage property overrides connection.  Default to 5 MB.
			string path = node.g();
			// -1 sends the whole stream through one buffered JJn upload. Any other value goes to
			// JJG, which rejects values below 5.
			if (chunkSize == -1) {
				JJn uploader = new JJn(_conn);
				uploader.sf(new System.IO.BufferedStream(stream));
				uploader.x(IUP.H(path, _conn.zD("ExtensionMap")));
				uploader.Wd(path);
			} else {
				new JJG(_conn).V(path,stream);
			}
		}

		public void UL()
		{
			if (_callback != null) {
				_callback.w();
			}
			_amazonClient.Dispose();
		}

		public static JJv[] c()
		{
			return new [] {JJv.DigitalOcean,JJv.Oracle,JJv.S3Compatible,JJv.AmazonS3};
		}
	}
}
