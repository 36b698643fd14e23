using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// A byte source reading another one through a buffer.
    /// </summary>
    internal class BufferedInputStream : ByteSource2
    {
        public BufferedInputStream(Stream source) : base(new BufferedStream(source))
        {
        }
    }
}
