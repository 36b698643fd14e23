/*
 * Wraps another IDocumentEditor and forwards every operation to it except copy, which is carried
 * out as a download followed by an upload through a local temporary file. CopyNode points the
 * worker's output stream at the temporary file, downloads through the wrapped editor, and restores
 * the original stream. It then uploads the file to the target under the source's file name, and in
 * every case passes the temporary path to AttributeMatcher.gp at the end.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	class CopyViaTempStorage : IDocumentEditor, IStorage
	{
		readonly IDocumentEditor source;
		readonly ResponseHandler parentWorker;
		readonly ConnectionSettings3 conn;

		public CopyViaTempStorage(IDocumentEditor source, ResponseHandler parentWorker, ConnectionSettings3 p_conn)
		{
			this.source = source;
			this.parentWorker = parentWorker;
			this.conn = p_conn;
		}

		public void OpenStream(RequestDescriptor node)
		{
			source.OpenStream(node);
		}

		public FilteredFileList ListChildren(RequestDescriptor node)
		{
			return source.ListChildren(node);
		}

		public void Close()
		{
			source.Close();
		}

		public bool DeleteNode(RequestDescriptor node)
		{
			return source.DeleteNode(node);
		}

		public void CopyNode(RequestDescriptor node, RequestDescriptor newNode)
		{
			// The temporary path combines D() and K() with only the last segment of the source
			// name, because LocalFileName strips any directory parts.
			String s_random = AttributeMatcher.D() + "\\" + AttributeMatcher.K() + "_" + LocalFileName(node.GetFileName());

			IBinaryStream tempChangeHandler = parentWorker.GetOutputStream();

			ByteSource2 outFileStream = null;
			LocalFileHandle inFileStream = null;

			try
			{
				inFileStream = new LocalFileHandle(s_random);
				parentWorker.SetOutputStream(inFileStream);

				OpenStream(node);
			}
			catch (Exception e)
			{
				ConnectionStringParser2.LogException(this.conn.GetLogger(), e);
				throw new ProviderException(AttributeMatcher.GetMessage(e));
			}
			finally
			{
				// The caller's stream is restored even when the download fails, so later downloads
				// through this worker write to it again.
				parentWorker.SetOutputStream(tempChangeHandler);

				try
				{
					if (inFileStream != null)
					{
						inFileStream.CloseStream();
					}
				}
				catch (IOException x)
				{
					ConnectionStringParser2.LogException(this.conn.GetLogger(), x);
				}
			}

			try
			{
				// newNode is changed in place; a target "dest" with source "report.csv" becomes
				// "dest/report.csv".
				newNode.SetUri(newNode.GetUri() + "/" + node.GetFileName());

				outFileStream = new FileByteSource(s_random);
				// The upload goes to the wrapped editor, so a source that rejects uploads makes
				// the whole copy fail with ProviderException.
				this.UploadNode(newNode, outFileStream);
			}
			catch (Exception e)
			{
				ConnectionStringParser2.LogException(this.conn.GetLogger(), e);
				throw new ProviderException(AttributeMatcher.GetMessage(e));
			}
			finally
			{
				try
				{
					if (outFileStream != null)
					{
						outFileStream.jkk();
					}
				}
				catch (IOException x)
				{
					ConnectionStringParser2.LogException(this.conn.GetLogger(), x);
				}

				AttributeMatcher.gp(s_random);
			}
		}

		public void MoveNode(RequestDescriptor srcNode, RequestDescriptor tgtNode)
		{
			source.MoveNode(srcNode, tgtNode);
		}

		// Keeps only the last name segment so the temporary file stays in the temporary folder.
		private static String LocalFileName(String p_name)
		{
			if (p_name == null)
			{
				return "";
			}

			// Backslashes are turned into '/' so either separator is stripped; "a\\b/c.txt" yields
			// "c.txt", and null yields "".
			return Path.GetFileName(p_name.Replace('\\', '/')) ?? "";
		}

		public void UploadNode(RequestDescriptor node, ByteSource2 src)
		{
			source.UploadNode(node, src);
		}

		public void Release()
		{
			source.Release();
		}
	}
}
