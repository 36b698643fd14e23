/*
 * Sends a stream as numbered parts. uploader.sp gives an upload id. The stream is read in blocks
 * of chunkSize megabytes, and each block is queued as a JJf job on a queue sized by MaxThreads. At
 * end of stream the code waits until the JJH listener has counted every queued part, throws any
 * recorded part error, and then calls uploader.l with the path and id. jobQueue.M() runs in
 * finally on every exit.
 */
namespace EvdeFen.Excel {
	sealed class JJG
	{
		readonly JKI _conn;

		public JJG(JKI conn)
		{
			_conn = conn;
		}

		public void V(string remotePath, JWl stream)
		{
			// This default is 10, not the 5 used in JJE, and values under 5 are rejected. A value
			// of 10 gives 10 * 1024 * 1024 = 10,485,760-byte blocks.
			int chunkSize = WnC.EC(_conn.zD("ChunkSize"), WnC.EC(_conn.zb("ChunkSize"), 10));
			if (chunkSize < 5) {
				throw new IDH("S3ConcurrentUploadManager","The ChunkSize should be at least 5 MB.");
			}

			int bufferSize = chunkSize * 1024 * 1024;
			JJn uploader = new JJn(_conn);
			string uploadId = uploader.sp(remotePath);

			int partNumber = 0;
			 
			JJH partUploadListener = new JJH();
			aQU jobQueue = new aQU(partUploadListener, WnC.EC(_conn.zb("MaxThreads"), 5));

			try {
				while (true) {
					// Each block needs a fresh array because the queued job keeps its array while
					// the next block is read.
					byte[] buf = new byte[bufferSize];
					int bytesread = 0;
					try {
						bytesread = stream.y(buf, 0, bufferSize);
						if (bytesread > 0) {
							// A short read is copied through WSB into an array of exactly
							// bytesread bytes, so the part carries no unused tail.
							if (bytesread != bufferSize) {
								WSB bos = new WSB();
								bos.c(buf,0,bytesread);

								buf = bos.J();
							}

							// The pre-increment makes part numbers start at 1.
							jobQueue.q(new JJf(++partNumber,remotePath,uploadId,buf,_conn));
						} else {
							// Waits until the finished count from M() reaches the number of queued
							// parts. Failed parts count as finished too, so the wait ends even
							// when a part fails. An empty stream queues nothing and passes at once
							// with 0.
							do {
								lock (_lockObj) {
									WnC.Wm(_lockObj, 20);
								}
							} while (partUploadListener.M() < partNumber);

							// Only the last error recorded by the listener is reported.
							if (partUploadListener.q() != null) {
								throw new IDH("S3ConcurrentUploadManager", WnC.vp(partUploadListener.q()));
							}

							uploader.l(remotePath,uploadId);
							return;
						}
					} catch (System.IO.IOException e) {
						JKW.p(_conn.J(), e);
						throw new IDH("S3ConcurrentUploadManager", WnC.vp(e));
					}
				}
			}
			finally {
				jobQueue.M();
			}
		}

		static object _lockObj = new object();
	}
}
