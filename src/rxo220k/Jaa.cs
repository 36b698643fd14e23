namespace rxo220k
{
	// <summary>
	// Helper class to perform block uploads to Azure Data Lake Gen2.
	// </summary>
	internal sealed class Jaa
	{
        private readonly JKI context;

		public Jaa(JKI context)
		{
			this.context = context;
		}
		
		// <param name="path"> the path of the file to write to </param>
		// <param name="input"> the input stream that needs to be uploaded </param>
		public void N(string path, JWl input)
		{
            int chunkSize = WnC.EC(this.context.zD("ChunkSize"), WnC.EC(this.context.zb("ChunkSize"), 10)) * 1024 * 1024;
            string pathWithoutHost = JaB.M(context.zT("ADLGen2FileSystem"), path, false);
            string uri = context.zT("ADLGen2Domain") + pathWithoutHost;
            Jal client = new Jal();

            client.H(context.u(), uri + "?resource=file&timeout=901", context.zT("ADLGen2Account"), "PUT", null);

			// Upload the data through parallel append jobs.
			long offset = 0L;
			int jobCount = 0;
			JaK listener = new JaK();
			aQU pool = new aQU(listener, context.x());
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
							
							pool.q(new JaJ(jobCount = jobCount + 1, uri, buffer, offset, context));

							offset += buffer.Length;
						}
						else
						{
							do
							{
								lock (syncRoot)
								{
									WnC.Wm(syncRoot, 20);
								}
							} while (listener.i() < jobCount);
							
							// Check if any request to Azure endpoint thrown error
							if (listener.u() != null)
							{
								throw new IDH("AzureDataLakeGen2ConcurrentUploadManager", WnC.vp(listener.u()));
							}

							// Commit the appended data.
                            client.H(context.u(), uri + "?action=flush&position=" + offset + "&retainUncommittedData=false&timeout=901", context.zT("ADLGen2Account"), "PATCH", null);

							return;
						}
					}
					catch (System.IO.IOException ioException)
					{
						JKW.p(context.J(), ioException);
                        
                        throw new IDH("AzureDataLakeGen2ConcurrentUploadManager", WnC.vp(ioException));
					}
				}
			}
			finally
			{
				pool.M();
			}
		}
		
        private static readonly object syncRoot = new object();
    }
}
