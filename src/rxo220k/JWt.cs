using System.IO;

namespace rxo220k
{
	// <summary>
	// Helper class to perform block uploads to Azure Blob Storage.
	// </summary>
	internal class JWt
	{
        private readonly JKI context;

        // Used only for concurrent uploads.
        private static readonly object syncRoot = new object();

        public JWt(JKI context)
        {
            this.context = context;
        }

        // <param name="container"> the name of the Blob container </param>
        // <param name="blobName"> the name of the Blob to write to </param>
        // <param name="input"> the input stream that needs to be uploaded </param>
        public void M(string container, string blobName, JWl input)
		{
            int chunkSize = WnC.EC(this.context.zD("ChunkSize"), WnC.EC(this.context.zb("ChunkSize"), 64)) * 1024 * 1024;
            JWo client = new JWo(this.context);
            client.d(container);
            client.w(true);
            client.r(blobName, 0, 0L);

			int partCount = 0;
			JWv listener = new JWv();
			aQU pool = new aQU(listener, WnC.EC(this.context.zb("MaxThreads"), 5));
			try
			{
				while (true)
				{
					byte[] buffer = new byte[chunkSize];
					int read = 0;
					try
					{
						read = input.y(buffer, 0, chunkSize);
						if (read > 0)
						{
							if (read != chunkSize)
							{
								WSB trimmed = new WSB();
								trimmed.c(buffer, 0, read);
								buffer = trimmed.J();
							}
							
							string blockId = WnC.Ns(WnC.V());
							client.a(blockId, 1);
							pool.q(new JWU(partCount = partCount + 1, container, blobName, blockId, buffer, this.context));
						}
						else
						{
							do
							{
								lock (syncRoot)
								{
									WnC.Wm(syncRoot, 20);
								}
							} while (listener.S() < partCount);

							if (listener.c() != null)
							{
								throw new IDH("AzureBlobConcurrentUploadManager", WnC.vp(listener.c()));
							}
							client.H(blobName, "");

							return;
						}
					}
					catch (IOException ioException)
					{
						JKW.p(this.context.J(), ioException);
                        
                        throw new IDH("AzureBlobConcurrentUploadManager", WnC.vp(ioException));
					}
				}
			}
			finally
			{
				pool.M();
			}
		}
	}
}
