/*
 * One part of JJG's upload, run on its job queue. Em creates its own JJn from the connection and
 * hands it the part's bytes and the ExtensionMap value for the path. It then calls q with the
 * path, part number and upload id. Es names the job by part number, for example
 * "S3UploadPartJob-3".
 */
namespace EvdeFen.Excel {
	sealed class JJf :Wvv
	{
		readonly int _partNumber;

		readonly byte[] _readBytes;

		readonly string _remotePath;

		readonly string _uploadId;

		readonly JKI _conn;

		public JJf(int partNumber,string remotePath,string uploadId,byte[] readBytes, JKI conn)
		{
			_partNumber = partNumber;
			_readBytes = readBytes;
			_remotePath = remotePath;
			this._uploadId = uploadId;
			_conn = conn;
		}

		public void Em(aRQ job)
		{
			JJn uploader = new JJn(_conn);
			uploader.t(this._readBytes);
			uploader.x(IUP.H(_remotePath, _conn.zD("ExtensionMap")));
			uploader.q(_remotePath, _partNumber, this._uploadId);
		}

		public string Es()
		{
			return ("S3UploadPartJob-" + _partNumber);
		}
	}
}
