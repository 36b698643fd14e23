using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	/// <summary>
	/// Uploads a file in two steps. A CREATE request is redirected by a 307, and the first chunk is
	/// sent to the address in the location header. Anything left in the stream is then sent through
	/// AppendToFile.
	/// </summary>
	class CreateFile : ICommand
	{
		private ByteSource2 fileInputStream;

		/// <summary>
		/// Request parameters
		/// </summary>
		private readonly HdfsRequestParams parameters = new HdfsRequestParams();

		public CreateFile()
		{
		}

		public void Execute(ConnectionContext context)
		{
			// FilePath, Content or Stream must be set. Without any of them there is nothing to
			// upload.
			if (AttributeMatcher.IsNullOrEmpty(Convert.ToString(context.GetInput("FilePath"))) && AttributeMatcher.IsNullOrEmpty(Convert.ToString(context.GetInput("Content"))) && context.GetObject("stream:Stream") == null)
			{
				throw new ParseException("", "FilePath, Content or Stream is required when calling UploadFile procedure.");
			}

			// ChunkSize is in megabytes and defaults to 64, giving 67108864 bytes. It also sets
			// how much of the file the first CREATE request carries.
			int chunkSize = AttributeMatcher.ParseInt(context.GetInput("ChunkSize"), 64) * 1024 * 1024;

			// prepare the request
			parameters.Load(context, HdfsOperationNames.WebHdfsOperation.CREATE);
			string[] scx = new[]{"Overwrite", "BlockSize", "Permission", "user.name"};
			string[] ssx = new[]{parameters.GetOverwrite(), parameters.GetBlockSize(), parameters.GetPermission(), parameters.GetUser()};
			parameters.AddParams(scx, ssx);

			// authorize the account one time only
			if (!AttributeMatcher.IsNullOrEmpty(parameters.GetFilePath()))
			{
				((ConnectionContext2)context.GetObject("connection")).f(LogLevel.F, context.GetInput("operationName"));
			}

			HdfsRequest request = new HdfsRequest(context);
			request.ApplySettings("", parameters.BuildUrl());

			// make sure there is no auto redirect.
			request.settings.SetRedirectMode(0);
			try
			{
				request.ExecuteWithHandling("put");
			}
			catch (ParseException)
			{
				// Only a 307 is expected. Any other error status is passed on to the caller.
				if (request.transport.Z() != 307)
				{
					// we are only interested if a 307 is returned, which gives us the datanode to write to
					throw;
				}
			}

			PropertyDictionary headers = request.transport.GetHeaders();
			bool toContinue = headers.ContainsKey("location");

			// if we cant continue, still need to provide some content for the initial request
			byte[] content = new byte[chunkSize];

			// Check if filePath and Content has been provided
			if(fileInputStream == null && parameters.GetFilePath() != null)
			{
				try
				{
					fileInputStream = new FileByteSource(parameters.GetFilePath());
				}
				catch (System.IO.FileNotFoundException)
				{
					throw new ParseException("", "File not found: " + parameters.GetFilePath());
				}
			}
			// Check if a stream has been provided
			else if (parameters.GetContentStream() != null)
			{
				fileInputStream = parameters.GetContentStream();
			}

			if (fileInputStream != null)
			{
				try
				{
					int bytesRead = fileInputStream.D(content, 0, chunkSize);

					// Last read required
					if (bytesRead != chunkSize)
					{
						ByteBuilder oStream = new ByteBuilder();
						oStream.AppendRange(content, 0, bytesRead);
						content = oStream.ToArray();
						fileInputStream.jkk();
						fileInputStream = null;
					}
				}
				catch (System.IO.IOException e)
				{
					throw new ParseException("", "Unable to read content: " + e.Message);
				}
			}
			else
			{
				content = AttributeMatcher.fA(parameters.GetContent());
			}

			// we upload the first part of the content through the namenode, which actually does not contain the data.
			// create a new request that contains the data at the location specified in the first response.
			if (toContinue)
			{
				string location = (string)headers.Get("location");
				request = new HdfsRequest(context);
				request.ApplySettings("", location);
				request.transport.T(content);
				request.ExecuteWithHandling("put");
			}

			// once we are done with the first request, the remaining content is appended to the file.
			if (fileInputStream != null)
			{
				JsonNodeBuilder json = context.CreateInput();
				AttributeMatcher.CopyAttributes(context.GetInput(), json, false);
				context.Invoke(new AppendToFile(fileInputStream), json);
			}

			context.GetOutput().Remove("*");
			context.SetOutput("Success", AttributeMatcher.Dy(toContinue));
			context.PushRecord();
		}
		public string GetDescription()
		{
			return "";
		}
	}
}
