/*
 * Reads the entries listed by folder.p one after another as one stream. Each entry's source comes
 * from FileEntry.stream or, when that is null, from progress.gd. Read returns data from at most
 * one entry per call. CloseEntry writes crc.L(), hasCreationTime = true and the number of bytes
 * actually read back into the FileEntry, then advances currentIndex. OpenNextEntry skips entries
 * with no source without closing them.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class MultiVolumeReadStream : Stream, IPackedSource, IEntryReader
	{
		private Folder folder;

		private IEntryIndex entryIndex;

		private IProgressSink progress;

		private long totalRead;

		/// <summary>
		/// Grows only as entries close, so Length stays behind Position while an entry is open.
		/// </summary>
		private long totalLength;

		private ByteSource currentStream;

		private bool entryOpen;

		private int currentIndex;

		private long currentRead;

		private long currentSize;

		private byte[] singleByte = new byte[1];

		private Crc32Hash crc = new Crc32Hash();

		public MultiVolumeReadStream(Folder folder, IEntryIndex entryIndex, IProgressSink progress)
		{
			this.progress = progress;
			this.folder = folder;
			this.entryIndex = entryIndex;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = 0;
			while (count > 0)
			{
				// An open entry whose stream is null ends the call with 0.
				if (currentIndex >= folder.p.y())
				{
					break;
				}
				if (entryOpen)
				{
					if (currentStream == null)
					{
						break;
					}
					int read = 0;
					// Example: size 10, currentRead 8 and count 5 give toRead 2. After those 2
					// bytes the entry closes and Read returns 2 rather than going on into the next
					// entry.
					long toRead = currentSize - currentRead;
					if (toRead > count)
					{
						toRead = count;
					}
					try
					{
						read = currentStream.WX(buffer, offset, (int)toRead);
						if (read > 0)
						{
							crc.G(buffer, (uint)offset, (uint)read);
							currentRead += read;
							totalRead += read;
						}
					}
					catch (IOException ex)
					{
						throw new CodecException(ex);
					}
					// A read of zero or less closes the entry early, and CloseEntry then stores
					// currentRead as its size, so a short source records the length it actually
					// gave.
					if (read <= 0 || currentRead >= currentSize)
					{
						CloseEntry();
					}
					if (read > 0)
					{
						result = read;
						// progress.Fl sees only the bytes returned by this call.
						progress.Fl(buffer, offset, result);
						break;
					}
				}
				else
				{
					OpenNextEntry();
				}
			}
			return result;
		}

		private void CloseEntry()
		{
			// Counted even when no source is open, so Close with nothing open adds zero and still
			// advances currentIndex.
			totalLength += currentRead;
			if (currentStream != null)
			{
				try
				{
					entryOpen = false;
					currentStream.XA();
					currentStream = null;
					if (currentIndex >= 0 && currentIndex < folder.p.y())
					{
						// Overwrites the entry's size and crcIndex with what was read, replacing
						// the values OpenNextEntry used to bound the read.
						FileEntry entry = entryIndex.q(folder.p.D(currentIndex));
						entry.crcIndex = (int)crc.L();
						entry.hasCreationTime = true;
						entry.size = currentRead;
					}
				}
				catch (IOException ex)
				{
					throw new CodecException(ex);
				}
			}
			currentIndex++;
			currentSize = 0L;
			currentRead = 0L;
		}

		public long GetTotalRead()
		{
			return totalRead;
		}

		public long GetTotalLength()
		{
			return totalLength;
		}

		public ByteSource AsChunkStream()
		{
			return (ByteSource)(Stream)this;
		}

		public void Close()
		{
			CloseEntry();
		}

		private void OpenNextEntry()
		{
			crc.q();
			currentRead = 0L;
			currentSize = 0L;
			// Picks the first remaining entry with a source; if none has one, currentIndex ends at
			// folder.p.y() and Read returns 0.
			while (currentIndex < folder.p.y())
			{
				FileEntry entry = entryIndex.q(folder.p.D(currentIndex));
				if (entry.stream != null)
				{
					currentStream = entry.stream;
				}
				else
				{
					currentStream = progress.gd(entry.accessTimeIndex);
				}
				if (currentStream != null)
				{
					entryOpen = true;
					currentSize = entry.size;
					break;
				}
				currentIndex++;
			}
		}

		public override bool CanRead => true;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		public override void Flush()
		{
		}

		public override long Length => GetTotalLength();

		public override long Position
		{
			get
			{
				return GetTotalRead();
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

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("no need to implement");
		}

		public long GetEntrySize(int index)
		{
			// Indexes entryIndex directly, not through folder.p; an index outside 0 to
			// entryIndex.y() throws CodecException.
			if (index < 0 || index >= entryIndex.y())
			{
				throw new CodecException("Index out of range");
			}
			return entryIndex.q(index).size;
		}
	}
}
