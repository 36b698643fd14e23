using System;

namespace SharePointConnector
{
	/// <summary>
	/// Request used to send the file system operations to the server.
	/// </summary>
	internal class HdfsRequest : RequestExecutor
	{

		/// <summary>
		/// If the response content is written to the output stream.
		/// </summary>
		private bool authRequest;

		/// <summary>
		/// Output stream to use
		/// </summary>
		private IBinaryStream outputStream;

		/// <summary>
		/// Set by the (context, true) constructor that the delete, mkdirs, rename and truncate
		/// commands use. It registers this object as an observer of the parsed response.
		/// </summary>
		private bool addFileHeader;

		/// <summary>
		/// Constructor.
		/// </summary>
		public HdfsRequest()
		{
		}

		/// <summary>
		/// Request constructor
		/// </summary>
		/// <param name="req"> </param>
		public HdfsRequest(ConnectionContext req): base(req)
		{
		}

		/// <summary>
		/// The dialect is created after the flags are set, because CreateDialect reads them.
		/// </summary>
		public HdfsRequest(ConnectionContext req, bool addFileHeader)
		{
			base.context = req;
			this.addFileHeader = addFileHeader;
			dialect = CreateDialect();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="req"> </param>
		/// <param name="outputStream"> </param>
		public HdfsRequest(ConnectionContext req, IBinaryStream outputStream)
		{
			// Using this constructor turns on streaming mode: every received block is written to
			// outputStream.
			base.context = req;
			this.authRequest = true;
			this.outputStream = outputStream;
			dialect = CreateDialect();
		}

		/// <summary>
		/// Fills in the connection settings for each request: the URL, the content type, a bearer
		/// token when a token is set, and integrated authentication when AuthScheme is Negotiate or
		/// Kerberos.
		/// </summary>
		public override void SetRequestBody(string url)
		{
			// set the connection properties.
			if (settings == null)
			{
				settings = new RequestSettings();
			}
			// A new RequestSettings object is created only when none exists yet, so values set
			// earlier, such as the redirect limit, are kept.
			settings.D(base.context.GetInput(), DataTypeConverter.GetLogger(base.context));

			settings.SetUrl(url);

			settings.SetMaskInputs(true);

			// set the headers for the connection.
			ApplyContentType();

			// add the bearer token if one was provided.
			if (!AttributeMatcher.IsNullOrEmpty(base.context.GetInput("token")))
			{
				settings.s("Bearer " + base.context.GetInput("token"));
			}

			// check if it is a Kerberos authenticated request.
			if (AttributeMatcher.EqualsIgnoreCase(base.context.GetInput("AuthScheme"), "Negotiate") || AttributeMatcher.EqualsIgnoreCase(base.context.GetInput("AuthScheme"), "Kerberos"))
			{
				settings.SetKerberos(true);
			}

		}

		public override ResponseDialect CreateDialect()
		{
			// write the response content into the output stream.
			if (authRequest)
			{
				// In streaming mode the response goes through ChunkWriter instead of being parsed.
				return new ChunkWriter(base.context, outputStream);
			}

			ElementDialect driver = new ElementDialect(base.context, true);
			if (addFileHeader)
			{
				driver.RegisterObserver(this);
			}
			return driver;

		}

		/// <summary>
		/// In streaming mode each block is written to the output stream, and a copy is kept only
		/// while the buffer is below its maximum size. Write errors are stored in lastError instead
		/// of being thrown.
		/// </summary>
		public override void OnDataReceived(int type, long retry, int len, byte[] eol)
		{
			if (authRequest) // we already have the full content available, need to save it into the chosen output stream.
			{
				try
				{
					if (this.responseBuffer.GetLength() < this.GetMaxBufferSize())
					{
						this.responseBuffer.AppendBytes(eol);
					}

					((ChunkWriter)dialect).WriteChunk(eol, 0, eol.Length);
				}
				catch (Exception e)
				{
					base.lastError = e;
				}
			}
			else
			{
				base.OnDataReceived(type, retry, len, eol);
			}
		}

		/// <summary>
		/// Custom dialect to realize the downloading of the file content
		/// </summary>
		private sealed class ChunkWriter : RawResponseDialect
		{
			/// <summary>
			/// The stream to write into. It is set when the object is created.
			/// </summary>
			private readonly IBinaryStream outputStream;

			public ChunkWriter(ConnectionContext req, IBinaryStream stream) : base(req)
			{
				// Turning off the response write stops the raw body from also being sent to the
				// normal output.
				SetWriteResponse(false);
				outputStream = stream;
			}

			public void WriteChunk(byte[] buffer, int offset, int count)
			{
				outputStream.WriteBuffered(buffer, offset, count);
			}
		}

	}
}
