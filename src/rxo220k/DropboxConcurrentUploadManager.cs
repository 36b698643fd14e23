using System;
using System.IO;

namespace rxo220k
{
	///<summary>
	/// Object used to concurrently upload a file to Dropbox by an upload session.
	///</summary>
	internal sealed class DropboxConcurrentUploadManager
	{
		private readonly JKI rootInputStream;

		/// <summary>
		/// Initializes a new instance of the DropboxConcurrentUploadManager.
		/// </summary>
		/// <param name="rootInputStream">The configurationsettings to use to connect to Dropbox.</param>
		public DropboxConcurrentUploadManager(JKI rootInputStream)
		{
			this.rootInputStream = rootInputStream;
		}
		public void upload(string fileName, JWl inputStream)
		{
			int chunkSize = WnC.EC(rootInputStream.zD("ChunkSize"),
												WnC.EC(rootInputStream.zb("ChunkSize"), 4));
            if(chunkSize==0 || chunkSize %4 !=0)
            {
				throw new IDH("DropboxConcurrentUploadManager", "The specified chunk size is not a multiple of 4. The data uploaded with concurrent sessions must be multiple of 4194304bytes.");
			}
			int buffSize = chunkSize * 1024 * 1024;
			// Begin an Upload session to get the session ID
			WBS connection = Jao.S(rootInputStream, false);
			string sessionID = startSession(connection);

			long offset = 0;
			int partNum = 0;
			JaE _listener = new JaE();
			aQU threadPool = new aQU(_listener,
				WnC.EC(rootInputStream.zb("MaxThreads"), 5));
			try
			{
				while (true)
				{
					byte[] incomingBffer = new byte[buffSize];
					int readCount;
					try
					{
						readCount = inputStream.y(incomingBffer, 0, buffSize);
						if (readCount > 0)
						{
							if (readCount != buffSize)
							{
								WSB mToSent = new WSB();
								mToSent.c(incomingBffer, 0, readCount);
								incomingBffer = mToSent.J();
							}
							threadPool.q(
											new JaH(++partNum, sessionID, incomingBffer, offset,
												readCount != buffSize, rootInputStream));
							offset = offset + readCount;
						}
						else
						{
							// Poll for completion before cleaning up
							do
							{
								lock (threadPoolGuard)
								{
									WnC.Wm(threadPoolGuard, 20);
								}
							} while (_listener.f() < partNum);

							if (_listener.N() != null)
							{
								throw new IDH("DropboxConcurrentUploadManager",
											  WnC.vp(_listener.N()));
							}
							else
							{
								closeSession(fileName, connection, sessionID, offset);
							}
							break;
						}
					}
					catch (IOException ioe)
					{
						JKW.p(rootInputStream.J(), ioe);
						throw new IDH("DropboxConcurrentUploadManager", WnC.vp(ioe));
					}
				}
			}
			finally
			{
				threadPool.M();
			}
		}

		/// <summary>
		/// Method that calls into dropbox services and finishes the session.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <param name="connection">The connection to use to finish the session.</param>
		/// <param name="sessionId">The session ID to finish.</param>
		/// <param name="offset">The number of bytes uploaded.</param>
		private static void closeSession(string fileName, WBS connection, string sessionId, long offset)
		{
			connection.mu("https://content.dropboxapi.com/2/files/upload_session/finish");
			WDm argsJSON = new WDm();
			argsJSON.J(false);
			argsJSON.M("/json/cursor/session_id", sessionId, WDC<WDK>.P);
			argsJSON.M("/json/cursor/offset", WnC.ms(offset), WDC<WDK>.eej);
			argsJSON.M("/json/commit/path", fileName, WDC<WDK>.P);
			argsJSON.M("/json/commit/mode", "overwrite", WDC<WDK>.P);
			connection.g("Dropbox-API-Arg", argsJSON.ToString());

			WBD webClient = new WBD();
			webClient.r(new WQv(connection));
		}

		/// <summary>
		/// Method that calls into dropbox to start the session and gets us the session ID.
		/// </summary>
		/// <param name="connection">The dropbox connection to use.</param>
		/// <returns>The session ID.</returns>
		private static string startSession(WBS connection)
		{
			connection.mu("https://content.dropboxapi.com/2/files/upload_session/start");
			connection.Fc("application/octet-stream");
			connection.g("Dropbox-API-Arg", "{\"session_type\":\"concurrent\"}");

			WBD webClient = new WBD();
			string jsonResponse = webClient.r(new WQv(connection));
			IBS parser = new IBS();
			parser.V(true);
			parser.a(jsonResponse);
			parser.c();
			parser.N("/json/session_id");
			return WnC.Cf(parser.V(), true);
		}

        /// <summary>
		/// Lock used while polling for the completion of the concurrent uploads.
		/// </summary>
        private static object threadPoolGuard = new object();
	}
}
