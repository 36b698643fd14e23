/*
 * Splits one continuous run of written bytes across a sequence of archive entries, sending each
 * run to the entry at currentIndex until that entry's recorded size is reached. Write drives the
 * cycle: when no entry is open it calls SkipEmptyEntries and then OpenEntry. It then sends up to
 * the open entry's remaining size through currentStream, crc.G and writer.uH. When the size is
 * reached, CloseEntry passes crc.L() to writer.XE and advances currentIndex. Zero-size entries are
 * opened and closed at once with no data.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class BlockWriteStream : Stream, IOutSink
	{
		private IArchiveWriter writer;

		private Folder folder;

		private IEntryIndex entryIndex;

		private long length;

		/// <summary>
		/// Position in the folder.p sequence; folder.p.D of it gives the file index passed to
		/// entryIndex and writer.
		/// </summary>
		private int currentIndex;

		private long currentWritten;

		/// <summary>
		/// Runs across all entries and is never reset, not even by Close, and it backs Position.
		/// </summary>
		private long totalWritten;

		private bool entryOpen;

		private long currentSize;

		private ByteSource currentStream;

		private Crc32Hash crc = new Crc32Hash();

		public BlockWriteStream(Folder folder, IEntryIndex entryIndex, IArchiveWriter writer)
		{
			this.writer = writer;
			this.folder = folder;
			this.entryIndex = entryIndex;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			int pos = offset;
			while (count != 0)
			{
				// Once currentIndex passes the last entry, the loop exits and any remaining count
				// is not sent anywhere.
				if (currentIndex >= folder.p.y())
				{
					break;
				}
				if (entryOpen)
				{
					// Example: currentSize 100, currentWritten 60 and count 50 give chunk 40; the
					// entry closes and the other 10 bytes go to the next entry on the next pass.
					long remaining = currentSize - currentWritten;
					long chunk = ((count < remaining) ? count : remaining);
					if (currentStream != null)
					{
						try
						{
							currentStream.WH(buffer, pos, (int)chunk);
						}
						catch (IOException ex)
						{
							throw new CodecException(ex);
						}
					}
					crc.G(buffer, (uint)pos, (uint)(int)chunk);
					int fileIndex = folder.p.D(currentIndex);
					writer.uH(fileIndex, buffer, pos, (int)chunk);
					pos += (int)chunk;
					currentWritten += chunk;
					totalWritten += chunk;
					remaining -= chunk;
					count -= (int)chunk;
					if (remaining == 0)
					{
						CloseEntry();
						// Closes any zero-size entries that follow right away, since a later call
						// may bring no bytes that would reach them.
						SkipEmptyEntries();
					}
				}
				else
				{
					SkipEmptyEntries();
					OpenEntry();
				}
			}
		}

		private void OpenEntry()
		{
			currentWritten = 0L;
			crc.q();
			if (currentIndex < folder.p.y())
			{
				int fileIndex = folder.p.D(currentIndex);
				FileEntry entry = entryIndex.q(fileIndex);
				currentSize = entry.size;
				currentStream = writer.Xk(fileIndex, entry.isEmptyStream);
				entryOpen = true;
			}
		}

		/// <summary>
		/// Passes the entry's crc.L() to writer.XE, then clears the per-entry state so the next
		/// pass opens the following entry.
		/// </summary>
		private void CloseEntry()
		{
			int fileIndex = folder.p.D(currentIndex);
			writer.XE(fileIndex, (int)crc.L());
			currentStream = null;
			currentIndex++;
			currentWritten = 0L;
			currentSize = 0L;
			entryOpen = false;
		}

		private void SkipEmptyEntries()
		{
			while (currentIndex < folder.p.y())
			{
				int fileIndex = folder.p.D(currentIndex);
				if (entryIndex.q(fileIndex).size != 0)
				{
					break;
				}
				OpenEntry();
				CloseEntry();
			}
		}

		/// <summary>
		/// Resets the entry cursor after Dispose, so a later Write would start again at the first
		/// entry; totalWritten keeps its value.
		/// </summary>
		public void Close()
		{
			try
			{
				Dispose();
			}
			catch (IOException ex)
			{
				throw new CodecException(ex);
			}
			currentStream = null;
			currentIndex = 0;
			currentWritten = 0L;
			currentSize = 0L;
			entryOpen = false;
		}

		public long GetLength()
		{
			return length;
		}

		public void SetLogicalLength(long value)
		{
			length = value;
		}

		public ByteSource AsChunkStream()
		{
			return (ByteSource)(Stream)this;
		}

		public int GetFlags()
		{
			return 0;
		}

		public long GetTotalWritten()
		{
			return totalWritten;
		}

		public override void Flush()
		{
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		public override long Length => GetLength();

		public override long Position
		{
			get
			{
				return GetTotalWritten();
			}
			set
			{
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("no need to implement");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("no need to implement");
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("no need to implement");
		}
	}
}
