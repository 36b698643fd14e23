/*
 * Uploads a byte source to Dropbox as one concurrent upload session. A start call returns a
 * session id. The content is then cut into fixed-size chunks, each queued as an append job on a
 * thread pool, and a finish call commits the file once every job has reported back. Each job
 * carries its own byte offset, so chunks may land in any order. UploadJobListener is the state
 * shared between the worker threads and the uploading thread: it counts finished jobs, failed ones
 * included, and keeps the last failure, which is checked before the finish call.
 */
using System;
using System.IO;
using System.Threading;

namespace SharePointConnector
{
	internal sealed class ConcurrentUploadSession
	{
        private static readonly System.Object syncRoot = new System.Object();

		private readonly ConnectionSettings3 settings;
		public ConcurrentUploadSession(ConnectionSettings3 session)
        {
            this.settings = session;
		}

		public void UploadInChunks(string path, ByteSource2 content)
		{
            // ChunkSize is read in megabytes, first from the operation properties, then from the
            // connection, else 4. Zero and any value not divisible by 4, including -1, are
            // rejected before any request is made.
            int chunk_size = AttributeMatcher.ParseInt(this.settings.GetProperty("ChunkSize"), AttributeMatcher.ParseInt(this.settings.GetConnectionProperty("ChunkSize"), 4));
			if (chunk_size == 0 || chunk_size % 4 != 0)
				throw new ParseException("DropboxConcurrentUploadManager",  "The specified chunk size is not a multiple of 4. The data uploaded with concurrent sessions must be multiple of 4194304bytes.");
            // The product is int arithmetic, so ChunkSize 8 gives 8388608 bytes and values of 2048
            // or more overflow.
            int buff_size = chunk_size * 1024 * 1024;//upload chunks have to be multiple of 4MB.
            // This one request object carries the start call and later the finish call.
            HttpRequest m = DropboxRequests.CreateRequest(this.settings, false);
            string session_id = StartSession(m);

            long offset = 0;
            int i = 0;
            ConcurrentTransferQueue queue;
            UploadJobListener listener = new UploadJobListener();
            queue = new ConcurrentTransferQueue(listener, AttributeMatcher.ParseInt(this.settings.GetConnectionProperty("MaxThreads"), 5));
			try
			{

				while (true)
				{
					byte[] buffer = new byte[buff_size];
					int bytesRead = 0;
					try
					{
						bytesRead = content.D(buffer, 0, buff_size);

						if (bytesRead > 0)
						{
							// A short read is treated as the last chunk: the buffer is trimmed to
							// the bytes read and the job is flagged to close the session. Content
							// made of exactly whole chunks ends with a zero read instead, so no
							// job carries the close flag.
							if (bytesRead != buff_size)
							{
								ByteBuilder sb = new ByteBuilder();
								sb.AppendRange(buffer, 0, bytesRead);
								buffer = sb.ToArray();
							}
							// The offset is the number of bytes queued before this chunk. With 4
							// MB chunks and 10 MB of content, the jobs get offsets 0, 4194304 and
							// 8388608, and the finish call gets 10485760. i numbers the jobs from
							// 1 and ends as the count of queued jobs.
							queue.n(new SessionAppendJob(++i, session_id, buffer, offset, bytesRead != buff_size, this.settings));
							offset += bytesRead;

						} else //finish the upload
						{
							// Polls until the listener has seen as many finished jobs as were
							// queued. Empty content queues none, so the body runs once and the
							// finish call goes out with offset 0.
							do
							{
								lock (syncRoot)
								{
									AttributeMatcher.Dp(syncRoot, 20);
								}

							} while (listener.GetCompletedCount() < i);
							// Failed jobs count as finished, so this check is what keeps a session
							// with a missing chunk from being committed; only the last failure is
							// reported.
							if (listener.GetLastException() != null)
								throw new ParseException("DropboxConcurrentUploadManager", AttributeMatcher.GetMessage(listener.GetLastException()));

							FinishSession(path, m, session_id, offset);
							break;
						}
					}
					catch (IOException e)
					{
						ConnectionStringParser2.LogException(this.settings.GetLogger(), e);
						throw new ParseException("DropboxConcurrentUploadManager", AttributeMatcher.GetMessage(e));
					}
				}
            } finally
            {
                // Runs on success and on each throwing path above, so WaitForAll is reached before
                // the method exits.
                queue.WaitForAll();

            }
        }

		/// <summary>
		/// Commits the session in overwrite mode at file_pos, the total of all bytes appended.
		/// </summary>
		private static void FinishSession(string path, HttpRequest m, string session_id, long file_pos)
		{
			m.SetUrl("https://content.dropboxapi.com/2/files/upload_session/finish");
			JsonBodyBuilder json = new JsonBodyBuilder();
			json.p(false);
            json.h("/json/cursor/session_id", session_id, JsonValueWriters<JsonConstants>.String);
            json.h("/json/cursor/offset", AttributeMatcher.DR(file_pos), JsonValueWriters<JsonConstants>.R);
            json.h("/json/commit/path", path, JsonValueWriters<JsonConstants>.String);
			json.h("/json/commit/mode", "overwrite", JsonValueWriters<JsonConstants>.String);
			m.AddHeader("Dropbox-API-Arg", json.ToString());
			HttpClient restAPI = new HttpClient();
			restAPI.h(new HttpCall(m));
		}

		/// <summary>
		/// Opens a session of type concurrent and returns the session_id from the JSON reply after
		/// DecodeEscapes.
		/// </summary>
		private static string StartSession(HttpRequest m)
		{
			m.SetUrl("https://content.dropboxapi.com/2/files/upload_session/start");
			m.SetContentType("application/octet-stream");
			JsonBodyBuilder json = new JsonBodyBuilder();
			json.p(false);
			m.AddHeader("Dropbox-API-Arg", "{\"session_type\":\"concurrent\"}");
			HttpClient restAPI = new HttpClient();
			string resp = restAPI.h(new HttpCall(m));
            JsonParser j = new JsonParser();
			j.L(true);
			j.SetText(resp);
			j.U();
			j.w("/json/session_id");
			return AttributeMatcher.DecodeEscapes(j.p(), true);
		}
	}

    /// <summary>
    /// One append_v2 call for a single chunk, run on a queue worker thread. It builds its own
    /// request, so jobs share no request object.
    /// </summary>
    internal sealed class SessionAppendJob : IJob
    {
        private readonly int sequence;
        private readonly string sessionId;
        private readonly long offset;
        private readonly byte[] data;
        private readonly bool close;
        private readonly ConnectionSettings3 settings;

        public SessionAppendJob(int count,string sessionId,byte[] data,long offset,bool last,ConnectionSettings3 session)
        {
            this.sequence = count;
            this.sessionId = sessionId;
            this.data = data;
            this.offset = offset;
            this.close = last;
            this.settings = session;
        }
        public void Execute(JobContext thread)
        {
            HttpRequest m = DropboxRequests.CreateRequest(this.settings, false);
            m.SetUrl("https://content.dropboxapi.com/2/files/upload_session/append_v2");
            m.SetContentType("application/octet-stream");
            JsonBodyBuilder json = new JsonBodyBuilder();
            json.p(false);
            json.h("/json/cursor/session_id", this.sessionId, JsonValueWriters<JsonConstants>.String);
            json.h("/json/cursor/offset", AttributeMatcher.DR(this.offset), JsonValueWriters<JsonConstants>.R);
            // The close flag is written only for the short last chunk; other chunks leave it out.
            if (close)
            {
                json.h("/json/close", AttributeMatcher.Dy(close), JsonValueWriters<JsonConstants>.Boolean);
            }
            m.AddHeader("Dropbox-API-Arg", json.ToString());
            HttpCall httpMethod = new HttpCall(m);
			try
			{
                httpMethod.T(this.data);
                httpMethod.Post();
			}
			finally
			{
                httpMethod.o();

			}
        }
        public string GetJobName()
        {
            return "DropboxAppendSessionJob-" + this.sequence;
        }
    }

    /// <summary>
    /// Both members are written from worker threads: the count uses Interlocked, and lastException
    /// keeps whichever failure was recorded last.
    /// </summary>
    internal sealed class UploadJobListener : IJobListener
    {
        private System.Exception lastException;
        private int completedCount = 0;

        public void OnJobStarted(JobContext thread)
        {
        }

        public void OnJobPaused(JobContext thread)
        {
        }

        public void OnJobResumed(JobContext thread)
        {
        }

        public void OnJobQueued(JobContext thread, IJob job)
        {
        }

        public void OnJobCompleted(JobContext thread, IJob job)
        {
            System.Threading.Interlocked.Increment(ref completedCount);
        }

        public void OnJobFailed(JobContext thread, IJob job, System.Exception ex)
        {
            System.Threading.Interlocked.Increment(ref completedCount);
            lastException = ex;
        }

        public System.Exception GetLastException()
        {
            return lastException;
        }

        public int GetCompletedCount()
        {
            return completedCount;
        }
    }
}
