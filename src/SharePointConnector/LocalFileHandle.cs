using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// A binary stream over a local file (or another stream): opened to read an existing file, or
    /// created empty to be written (a download target).
    /// </summary>
    internal class LocalFileHandle : IBinaryStream
    {
        private readonly Stream stream;
        private bool open = true;

        public LocalFileHandle(string path, bool readOnly)
        {
            // Reading needs an existing file and lets others write to it meanwhile. Writing
            // creates the file or truncates an existing one, and lets others only read.
            stream = readOnly ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) : new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// The one-argument form opens for writing, so an existing file is emptied.
        /// </summary>
        public LocalFileHandle(string path) : this(path, false)
        {
        }

        /// <summary>
        /// The handle takes over the stream, and CloseStream disposes it.
        /// </summary>
        public LocalFileHandle(Stream stream)
        {
            this.stream = stream;
        }

        public bool CanRead()
        {
            return stream.CanRead;
        }

        public bool CanWrite()
        {
            return stream.CanWrite;
        }

        public bool CanSeek()
        {
            return stream.CanSeek;
        }

        public bool IsOpenStream()
        {
            // Reports only whether CloseStream ran, not the state of the stream itself.
            return open;
        }

        public bool CanTimeout()
        {
            return stream.CanTimeout;
        }

        public void SeekTo(long offset, SeekOrigin origin)
        {
            stream.Seek(offset, origin);
        }

        public int ReadBytes(byte[] buffer)
        {
            return ReadBuffer(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads up to count bytes; 0 at the end.
        /// </summary>
        public int ReadBuffer(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public void WriteBytesBuffer(byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }

        public void WriteBuffered(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public void SetLength(long length)
        {
            stream.SetLength(length);
        }

        public void SetPosition(long position)
        {
            stream.Position = position;
        }

        public void SetBufferSize(int size)
        {
        }

        public void FlushStream()
        {
            stream.Flush();
        }

        public void CloseStream()
        {
            // A second close does nothing.
            if (open)
            {
                open = false;
                stream.Dispose();
            }
        }

        public void ResetStream()
        {
            // Needs a seekable stream, as do SeekTo, SetPosition, SetLength and GetLength.
            stream.Position = 0;
        }

        public long GetLength()
        {
            return stream.Length;
        }
    }
}
