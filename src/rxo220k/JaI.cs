namespace rxo220k
{
	// <summary>
	// Helper class to perform block uploads to Azure Data Lake Gen1.
	// </summary>
	internal sealed class JaI
	{
        private readonly JKI context;

		internal JaI(JKI context)
		{
			this.context = context;
		}
		
		// <param name="path"> the path of the file to write to </param>
		// <param name="input"> the input stream that needs to be uploaded </param>
		public void i(string path, JWl input)
		{
            int chunkSize = WnC.EC(this.context.zD("ChunkSize"), WnC.EC(this.context.zb("ChunkSize"), 10)) * 1024 * 1024;
            string uri = WnC.Wf("https://{0}.azuredatalakestore.net/webhdfs/v1", this.context.zD("Account")) + "/" + WnC.mx(path);

            new Jal().H(this.context.u(), uri + "?op=CREATE&overwrite=true", this.context.zD("Account"), "PUT", null);
			
			// Upload the data through APPEND.
			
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

                        new Jal().o(this.context.u(), uri + "?op=APPEND", this.context.zD("Account"), "POST", null, buffer);
					}
					else
					{
						break;
					}
				}
				catch (System.IO.IOException ioException)
				{
					JKW.p(this.context.J(), ioException);
                    
                    throw new IDH("AzureDataLakeGen1MultiChunkUploadManager", WnC.vp(ioException));
				}
			}
		}
	}
}
