using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// Opens the binary streams the sources read from and write to: a local file to read (p) or
    /// to write (n), or a stream a connection property holds (o).
    /// </summary>
    internal static class StreamFactory
    {
        public static IBinaryStream p(string path, bool writable, int bufferSize)
        {
            return new LocalFileHandle(path, !writable);
        }

        public static IBinaryStream n(string path, bool overwrite)
        {
            return new LocalFileHandle(path, false);
        }

        /// <summary>
        /// The value as a binary stream: an IBinaryStream as it is, a Stream or bytes wrapped; null
        /// for anything else.
        /// </summary>
        public static IBinaryStream o(object value, bool writable, int bufferSize)
        {
            if (value is IBinaryStream)
            {
                return (IBinaryStream) value;
            }
            if (value is Stream)
            {
                return new LocalFileHandle((Stream) value);
            }
            if (value is byte[])
            {
                return new LocalFileHandle(new MemoryStream((byte[]) value, writable));
            }
            return null;
        }
    }
}
