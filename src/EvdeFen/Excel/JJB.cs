/*
 * Exposes a local folder as a storage. zh lists a folder's entries into a JJy. zW either reuses
 * the stream that _conn.f() supplies or opens the file itself, then passes its bytes to the
 * callback in 10240-byte blocks. PmC sets a flag that the read loop checks between blocks, so a
 * cancel takes effect after the current block. UL notifies the callback and closes only a stream
 * this class opened. Move and upload throw, while copy and delete are handed to WnC.
 */
using EvdeFen.Sql;

namespace EvdeFen.Excel {
	class JJB :JJQ, WzU
	{
		aUP _stream;

		readonly JKR _callback;

		readonly JKI _conn;

		bool _cancel;

		public JJB(JKI conn, JKR callback)
		{
			_conn = conn;
			this._callback = callback;
		}

		public JJy zh(JJz node)
		{
			_conn.c().p(WPR.e, "ListFilesFromLocalFolder");
			try {
				string path = node.g();

				// The folder path must end with the separator from JlG.e() so that path + name
				// below forms a full child path.
				if (!path.EndsWith(JlG.e())) {
					path += JlG.e();
				}
				afv utils = new afv(null);
				afm[] files = utils.Yk(path, "*", "all");

				// A null result from Yk gives an empty list rather than null.
				if (files == null) {
					return JKW.J(_conn);
				}

				JJy nodes = JKW.J(_conn);

				foreach (var file in files) {
					string name = file.X;
					bool isDir = WnC.Ep(file.F,"dir");

					// Directory names get a trailing separator so their stored paths can be listed
					// again as folders; the node is built with !isDir, so that flag is true for
					// files only.
					if (isDir) {
						name += JlG.e();
					}
					nodes.Add(new JJz(_conn.M(),path + name,file.X,!isDir,file.q));
				}
				return nodes;
			} catch (System.Exception ex) {
				throw JKW.r(ex);
			}
		}

		public void zW(JJz node)
		{
			try {
				if (_conn.f() != null) {
					_stream = _conn.f();
				} else {
					_conn.c().p(WPR.e, "ReadFromLocalFile");
					JKW.N(node.g());
					// The buffer size scales with RowScanDepth: the default of 1000 gives 1000 *
					// 2048 = 2,048,000 bytes.
					int rowScanDepth = WnC.EC(_conn.zD("RowScanDepth"), 1000);
					_stream = aUU.p(node.g(),false,rowScanDepth * 2048);
				}
				// Rewinds to the start when zI() is true, so a stream supplied by the connection
				// is read from the beginning.
				if (_stream.zI()) {
					_stream.hh(0,aUt.Begin);
				}
				ReadStream();
			} catch (System.Exception ex) {
				throw JKW.r(ex);
			}
		}

		public void PmC()
		{
			_cancel = true;

			if (_callback != null) {
				_callback.t();
			}
		}

		public bool zL(JJz node)
		{
			_conn.c().p(WPR.e, "DeleteLocalFile");
			if (WnC.Yp(node.g())) {
				return WnC.Yx(node.g());
			} else {
				return WnC.Yq(node.g());
			}
		}

		public void hU(JJz node,JJz newNode)
		{
			WnC.w(node.g(), newNode.g(), true);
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
			// A stream that came from _conn.f() is left open for the connection; errors while
			// closing are ignored.
			if (_conn.f() == null && _stream != null) {
				try {
					_stream.UL();
				} catch (System.Exception) {
				}
			}
		}

		public static JJv[] u()
		{
			return new JJv[] {JJv.File,JJv.JeeVirtualFTP};
		}

		void ReadStream()
		{
			int bufferlength = 10240;
			byte[] buffer = new byte[bufferlength];
			long totalbytes = 0;
			int bytesread;
			while (!_cancel && (bytesread = _stream.Yv(buffer,0,bufferlength)) > 0) {
				totalbytes += bytesread;
				_callback.E(1, totalbytes,0,buffer,0,bytesread);
			}

			// RD(1) runs once the loop ends, whether the data ran out or _cancel was set.
			_callback.RD(1);
		}
	}
}
