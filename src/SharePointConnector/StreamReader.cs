/*
 * Streams one package entry in chunks instead of extracting it whole. Open finds the entry by a
 * case-insensitive name match and takes its ByteSource2 from the session. Each ReadNext reads up
 * to 4096 bytes, puts the bytes left from the last chunk in front of them, and passes every token
 * cut by XmlChunkReader to LineSink.W.
 */
using System;

namespace SharePointConnector
{
	sealed class StreamReader : LineReaderBase
	{
		private ByteSource2 source;

		public StreamReader(ZipPackage session) : base(session) {}

		public override void Open(System.String name)
		{
			base.Open(name);
			for (int i = Session.CountEntries(), j = 0; j < i; j++)
			{
				System.String n = Session.y(j);
				if (AttributeMatcher.EqualsIgnoreCase(name, n))
				{
					Session.w(j, Session.T(j));
					// When no entry matches, source is left unset.
					source = (ByteSource2) Session.o(j);
					return ;
				}
			}
		}

		/// <returns> true if another entry is read. false caller should
		/// do nothing.
		/// </returns>
		public override bool ReadNext()
		{
			return this.ReadChunk();
		}

		private bool ReadChunk()
		{
			byte[] buf = null;
			byte[] read_buf = new byte[4096];
			try
			{
				int bytes = source.D(read_buf, 0, read_buf.Length);
				// A read of zero or fewer bytes leaves buf null, which closes the source and
				// returns false.
				if (bytes > 0)
				{
					if (PendingBytes != null)
					{
						buf = new byte[bytes + PendingBytes.Length];
						System.Array.Copy(PendingBytes, 0, buf, 0, PendingBytes.Length);
						System.Array.Copy(read_buf, 0, buf, PendingBytes.Length, bytes);

						PendingBytes = null;
					}
					else
					{
						buf = new byte[bytes];
						System.Array.Copy(read_buf, 0, buf, 0, bytes);
					}
				}

				if (buf != null && buf.Length > 0)
				{
					XmlChunkReader bkk = new XmlChunkReader(buf);
					while (bkk.ReadToken())
						LineSink.W(bkk.GetToken());
					PendingBytes = bkk.GetPendingBytes();

					// buf is set only after a positive read, so this returns true for every chunk
					// that held data.
					return !(bytes == - 1);
				}
				else
				{
					this.CloseSource();
				}
			}
			catch (System.Exception e)
			{
				// Any failure, including one from the sink, is rethrown as EngineException.
				throw new EngineException(e);
			}
			return false;
		}

		public override void Close()
		{
			if (Session != null)
			{
				this.CloseSource();
			}
		}

		private void CloseSource()
		{
			try
			{
				if (source != null)
				{
					source.jkk();
				}
			}
			catch (System.IO.IOException e)
			{
				throw new EngineException(e);
			}
		}
	}
}
