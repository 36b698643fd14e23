using System.IO;

namespace HubSpotConnector
{
    /// <summary>
    /// The content of a file given as a stream ("stream:content").
    /// </summary>
    internal class FileContentStream : MemoryStream
    {
        public FileContentStream(byte[] content) : base(content)
        {
        }
    }
}
