using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	/// <summary>
	/// Pushes bytes onto the end of an existing remote file, reading them from a stream, a local
	/// file or the Content string. CreateFile reuses it, passing its half-read stream to send the
	/// rest of an upload.
	/// </summary>
	class AppendToFile : ICommand
	{
		/// <summary>
		/// Stream providing the content to append.
		/// </summary>
		private ByteSource2 fileInputStream;

		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public AppendToFile()
		{
		}

		/// <summary>
		/// The stream passed here is replaced if the context carries a "fileinputstream" object,
		/// and used only when none is found there.
		/// </summary>
		public AppendToFile(ByteSource2 fileInputStream): this()
		{
			this.fileInputStream = fileInputStream;
		}

		public void Execute(ConnectionContext context) 
		{
			// At least one of FilePath, Content or Stream must be set. All three empty means there
			// is nothing to append, so the call fails before any request is built.
			if (AttributeMatcher.IsNullOrEmpty(Convert.ToString(context.GetInput("FilePath"))) && AttributeMatcher.IsNullOrEmpty(Convert.ToString(context.GetInput("Content"))) && context.GetObject("stream:Stream") == null)
			{
				throw new ParseException("", "FilePath, Content or Stream is required when calling AppendToFile procedure.");
			}

			// ChunkSize is read in megabytes and defaults to 64. With the default the buffer is 64
			// * 1024 * 1024 = 67108864 bytes. Values of 2048 or more overflow int.
			int chunkSize = AttributeMatcher.ParseInt(context.GetInput("ChunkSize"), 64) * 1024 * 1024;

			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.APPEND);
			// The user name goes on the query string as "user.name". AddParam leaves it out when
			// it is empty.
			string[] scx = new[]{"user.name"};
			string[] ssx = new[]{parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// authorize the account one time only when a file path was provided.
			if (!AttributeMatcher.IsNullOrEmpty(parameters.GetFilePath()))
			{
				((ConnectionContext2)context.GetObject("connection")).f(LogLevel.F, context.GetInput("operationName"));
			}

			// A stream already stored on the context wins over the one given to the constructor.
			ByteSource2 fileInputStream = (ByteSource2)context.GetObject("fileinputstream");

			if (fileInputStream != null)
			{
				this.fileInputStream = fileInputStream;
			}
			// Check if filePath and Content has been provided
			if (this.fileInputStream == null && parameters.GetFilePath() != null)
			{
				try
				{
					this.fileInputStream = new FileByteSource(parameters.GetFilePath());
				}
				catch (System.IO.FileNotFoundException)
				{
					throw new ParseException("", "File not found: " + parameters.GetFilePath());
				}
			}
			else if (this.fileInputStream == null && parameters.GetContentStream() != null)
			{
				this.fileInputStream = parameters.GetContentStream();
			}

			byte[] content;
			bool done = false;

			if (this.fileInputStream != null)
			{
				try
				{
					while (true)
					{
						// A fresh buffer is allocated for every chunk, so an array handed to
						// SendChunk is never overwritten by the next read.
						content = new byte[chunkSize];

						int bytesRead = this.fileInputStream.D(content, 0, chunkSize);
						// A read of zero or less marks the end of the stream and ends the loop. An
						// empty stream therefore sends no request and leaves done false.
						if (bytesRead <= 0)
						{
							break;
						}
						else if (bytesRead != chunkSize)
						{
							ByteBuilder oStream = new ByteBuilder();
							oStream.AppendRange(content, 0, bytesRead);
							content = oStream.ToArray();
						}
						// Each chunk is a separate APPEND call, so the file grows in read order.
						// Only the result of the last chunk is reported.
						done = SendChunk(context, parameters, content);
					}
					// The stream is closed only when the loop ends normally. An IOException skips
					// this close and the result is reported as not successful.
					this.fileInputStream.jkk();
				}
				catch (System.IO.IOException)
				{
					done = false;
				}
			}
			else
			{
				// With no stream at all, the whole Content string is converted to bytes and sent
				// as a single chunk.
				content = AttributeMatcher.fA(parameters.GetContent());
				done = SendChunk(context, parameters, content);
			}
			context.GetOutput().Remove("*");
			context.SetOutput("Success", AttributeMatcher.Dy(done));
			context.PushRecord();
		}

		/// <summary>
		/// Helper method to send a request to append to the file.
		/// </summary>
		private bool SendChunk(ConnectionContext context, HdfsRequestParams p, byte[] content)
		{
			// send the first request.

			// check the status of the first response.
			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", p.BuildUrl());
			// Turns off automatic redirects so that the 307 and its location header reach this
			// code.
			request.settings.SetRedirectMode(0);
			try
			{
				request.ExecuteWithHandling("post");
			}
			catch (ParseException)
			{
				// With redirects off, the 307 arrives as an error. Any other status is passed up
				// to the caller unchanged.
				if (request.transport.Z() != 307)
				{
					// we are only interested if a 307 is returned, which gives us the datanode to write to
					throw;
				}
			}

			PropertyDictionary headers = request.transport.GetHeaders();
			bool toContinue = headers.ContainsKey("location");

			// if a 307 has been returned, get the location header so that we can send a new request to append data.
			if (toContinue)
			{
				string location = (string)headers.Get("location");
				request = new HdfsRequest(context);
				request.ApplySettings("", location);

				// send the data.
				request.transport.T(content);
				request.ExecuteWithHandling("post");
			}
			return toContinue;
		}

		public string GetDescription()
		{
			return "";
		}
	}
}
