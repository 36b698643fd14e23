/*
 * Buffers the bytes one coder writes so another can read them, either in a temp file under the
 * given directory or, when the path is empty, in an in-memory ByteComparer. Writes append and
 * update a byte count and a running CRC32. Reads advance a single read position and, on the file
 * path, start by seeking to offset 0. Data must therefore be fully written before reading begins,
 * which FolderCoder arranges by running coders one after another. ReadStream and WriteStream wrap
 * it as forward-only streams.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	/// <summary>
	/// LZMA用、フォルダ内のデコードストリーム
	/// </summary>
	internal sealed class TempStream : IPackedSource, IOutSink
	{
		public TempStream(string path)
		{
			// A null or empty path selects memory mode; in file mode the temp file is created only
			// on first use.
			if (path != null && path.Length > 0)
			{
				iTempPath = new PathHelper(path);
				iUseTemp = true;
			}
			else 
			{
                iLockMemory = new ByteComparer();
				iUseTemp = false;
			}
		}

		/// <summary>
		/// 一時ファイル。最初の使用時に作成する。
		/// </summary>
		public FileAccessor GetTempStream()
		{
			if (iUseTemp && iTmpFile == null)
			{
				iTmpFile = CreateTempFile(iTempPath);
			}
			return iTmpFile;
		}

		private FileAccessor CreateTempFile(PathHelper dir)
		{
			try
			{
				iTemp = PathHelper.GetTempFile("sevenzTemp", "tmpfile", dir);
				// Opened for reading and writing; an IOException is rethrown as CodecException.
				return new FileAccessor(iTemp, "rw");
			}
			catch (System.IO.IOException ex)
			{
                throw new CodecException(ex);
			}
		}

        /// <summary>
        /// 展開ストリームからの読み取り。
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
		{
			// -1 marks nothing read, and a negative result is returned as 0, so 0 means no data.
			long size = -1;

			if (iUseTemp)
			{
				try
				{
					// The first read, at position 0, seeks to the start, because writing left the
					// file pointer at the end.
					if (iPosition <= 0)
					{
						GetTempStream().Seek(0);
					}
					size = GetTempStream().Read(buffer, offset, count);
				}
				catch (System.IO.IOException ex)
				{
                    throw new CodecException(ex);
				}
			}
			else 
			{
				// Memory mode copies min(remaining, count) bytes from the current position.
				// Example: with 10 bytes stored, position 8 and count 4, it copies 2 and moves the
				// position to 10.
				long remain = iLockMemory.Size() - iPosition;
				if (remain > 0)
				{
					size = System.Math.Min(remain, count);

					// もう少し良い方法がありそうだが、お手軽に。
					if (size > 0)
					{
						byte[] workbuff = iLockMemory.GetBuffer((int)iPosition, (int)(iPosition + size));
						for (int i = 0; i < size; i++)
						{
							buffer[offset + i] = workbuff[i];
						}
					}
				}
			}
		
			if (size > 0)
			{
				iPosition += size;
			}

			if (size < 0)
			{
				return 0;
			}
			return (int)size;
		}

		/// <summary>
		/// 展開ストリームへの書き込み。
		/// </summary>
		public void Write(byte[] buffer, int offset, int count)
		{
			if (iUseTemp)
			{
				try
				{
					GetTempStream().Write(buffer, offset, count);
				}
				catch (System.IO.IOException ex)
				{
                    throw new CodecException(ex);
				}
			}
			else 
			{
				try
				{
					// AddData takes start and end offsets, not a count. Any failure here is
					// reported as out of memory, with a hint to set a temp path.
					iLockMemory.AddData(buffer, offset, offset + count);
				}
				catch (Exception)
				{
					throw new CodecException(153, "Out of memory, please set TempPath config.");
				}
			}
			// The byte count and CRC cover every byte written, in either mode.
			iStreamSize += count;

			iCrc.Update(buffer, (uint)offset, (uint)count);
		}

		/// <summary>
		/// 展開サイズ
		/// </summary>
		public long GetBytesWritten()
		{
			return iStreamSize;
		}

		public int GetCrc()
		{
			return (int)iCrc.GetValue();
		}

		/// <summary>
		/// Deletes the temp file, frees the memory buffer and rewinds the read position. The byte
		/// count and CRC are kept, so GetBytesWritten and GetCrc still answer after closing.
		/// </summary>
		public void Close()
		{
			if (iTmpFile != null)
			{
				try
				{
					iTmpFile.Close();
					iTmpFile = null;

					iTemp.Delete();
                    iTemp = null;
				}
				catch (System.IO.IOException ex)
				{
                    throw new CodecException(ex);
				}
			}

			if (iLockMemory != null) {
				iLockMemory.Dispose();
			}

		    iPosition = 0;
		}

		public long GetSize()
		{
			// A positive declared length from SetDeclaredLength takes precedence over the bytes
			// actually written.
			if (iOriginalSize > 0)
			{
				return iOriginalSize;
			}
			return iStreamSize;
		}

		public void SetDeclaredLength(long size)
		{
			iOriginalSize = size;
		}

		/// <summary>
		/// メモリ使用時のバッファ
		/// </summary>
		public byte[] GetBuffer()
		{
			if (iUseTemp)
			{
                throw new CodecException("Not to support get buffer when it uses temp file.");
			}
			return iLockMemory.GetBuffer();
		}

		public ByteSource AsReadStream()
		{
			// One adapter of each kind is created on first request and then reused.
			if (iInput == null) 
			{
				iInput = new ReadStream(this);
			}
			return (ByteSource)(System.IO.Stream)iInput;
		}

		public ByteSource AsWriteStream()
		{
			if (iOutStream == null)
			{
				iOutStream = new WriteStream(this);
			}
			return (ByteSource)(System.IO.Stream)iOutStream;
		}

		/// <summary>
		/// 展開ストリームからの読み取りポインタ。
		/// </summary>
		public long GetReadPosition()
		{
			return iPosition;
		}

		public void Flush()
		{
		}

		/// <summary>
		/// ストリーム全体サイズ
		/// </summary>
		private long iStreamSize;

		/// <summary>
		/// メモリ展開時のストリーム。
		/// </summary>
		private ByteComparer iLockMemory;

		/// <summary>
		/// 宣言された展開サイズ
		/// </summary>
		private long iOriginalSize = 0;

		/// <summary>
		/// 一時ファイル系。
		/// </summary>
		private FileAccessor iTmpFile;
		private PathHelper iTemp;
		private PathHelper iTempPath;
		private bool iUseTemp;

		/// <summary>
		/// 読み書きポインタ 展開ストリームからの読み込み。 
		/// </summary>
		private long iPosition = 0;

		/// <summary>
		/// CRCチェック値
		/// </summary>
		private Crc32Hash iCrc = new Crc32Hash();

        private ReadStream iInput;
        private WriteStream iOutStream;
    }

    /// <summary>
    /// A read-only, non-seekable view that forwards reads to the TempStream. Length is its declared
    /// or written size, Position is its read position, and setting Position has no effect.
    /// </summary>
    internal sealed class ReadStream : System.IO.Stream
    {
        TempStream m_myTempStream;

        internal ReadStream(TempStream p_myTempStream)
        {
            m_myTempStream = p_myTempStream;
        }

        public override int Read(byte[] buffer,
                        int offset,
                        int count)
        {
            return m_myTempStream.Read(buffer,offset,count);
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        { }

        public override long Length
        {
            get
            {
                return m_myTempStream.GetSize();
            }
        }

        public override long Position
        {
            get
            {
                return m_myTempStream.GetReadPosition();
            }

            set
            { }
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Not Support seek");
        }

        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("Not Support set length");
        }

        public override void Write(byte[] buffer,
                        int offset,
                        int count)
        {
            throw new System.NotSupportedException("Not Support write");
        }
    }

    /// <summary>
    /// A write-only view that forwards writes to the TempStream. Position reports the bytes written
    /// so far, and Read, Seek and SetLength throw.
    /// </summary>
    internal sealed class WriteStream : System.IO.Stream
    {
        TempStream m_myTempStream;

        internal WriteStream(TempStream p_myTempStream)
        {
            m_myTempStream = p_myTempStream;
        }

        public override void Write(byte[] buffer,
                        int offset,
                        int count)
        {
            m_myTempStream.Write(buffer,offset,count);
        }

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override void Flush()
        { }

        public override long Length
        {
            get
            {
                return m_myTempStream.GetSize();
            }
        }

        public override long Position
        {
            get
            {
                return m_myTempStream.GetBytesWritten();
            }

            set
            { }
        }

        public override int Read(byte[] buffer,
                       int offset,
                       int count)
        {
            throw new System.NotSupportedException("Not support read");
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Not support seek");
        }

        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("Not support set length");
        }
    }
}
