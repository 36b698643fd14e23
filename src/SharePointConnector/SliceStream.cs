/*
 * Presents the window [start, start + length) of an IByteSource as a read-only Stream. It tracks
 * its own absolute position and passes it to source.G before reads unless positionSynced is set.
 * Position, Seek and endPosition use absolute source offsets, while Length, GetEntryLength and
 * GetEntryOffset are relative to startPosition.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	internal sealed class SliceStream : Stream, IPackedSource
	{
		internal IByteSource source;

		internal long position;

		internal long endPosition;

		internal long startPosition;

		/// <summary>
		/// When true, Read skips source.G and relies on source already standing at position.
		/// </summary>
		internal bool positionSynced;

		public SliceStream(IByteSource source, long start, long length)
		{
			this.source = source;
			startPosition = start;
			position = start;
			endPosition = start + length;
			positionSynced = false;
			try
			{
				// Calls source.G once at construction, with any IOException rethrown as
				// CodecException.
				source.G(position);
			}
			catch (System.IO.IOException ex)
			{
				throw new CodecException(ex);
			}
		}

		public void SetPositionSynced(bool synced)
		{
			positionSynced = synced;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Clamps the request to the window end; once nothing remains Read returns 0, as
			// Stream callers expect at end.
			if ((long)count > endPosition - position)
			{
				// Example: position 5 bytes short of endPosition with count 10 reads at most 5
				// bytes.
				count = (int)(endPosition - position);
				if (count == 0)
				{
					return 0;
				}
			}
			try
			{
				if (!positionSynced)
				{
					source.G(position);
				}
				int read = source.D(buffer, offset, count);
				if (read > 0)
				{
					// Advances only by the bytes actually returned, so a short read leaves the
					// next read starting right after them.
					position += read;
				}
				return read;
			}
			catch (System.IO.IOException ex)
			{
				throw new CodecException(ex);
			}
		}

		public long GetEntryOffset()
		{
			return position - startPosition;
		}

		public void Close()
		{
		}

		public long GetEntryLength()
		{
			return endPosition - startPosition;
		}

		public ByteSource AsChunkStream()
		{
			return (ByteSource)(Stream)this;
		}

		public override bool CanRead => true;

		public override bool CanSeek => true;

		public override bool CanWrite => false;

		public override void Flush()
		{
		}

		public override long Length => endPosition - startPosition;

		public override long Position
		{
			get
			{
				return position;
			}
			// Takes an absolute offset with no range check; the next Read passes it to source.G
			// unless positionSynced is set.
			set
			{
				position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
			case SeekOrigin.Begin:
				position = offset;
				break;
			case SeekOrigin.Current:
				position += offset;
				break;
			case SeekOrigin.End:
				// End is endPosition, an absolute offset, so Seek(0, End) sets position to start +
				// length.
				position = endPosition + offset;
				break;
			}
			return position;
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("no need to implement");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("no need to implement");
		}
	}
}
