using System.IO;

namespace HubSpotConnector
{
    /// <summary>
    /// The content of a file given as a stream ("stream:content").
    /// </summary>
    internal class gtg : MemoryStream
    {
        public gtg(byte[] content) : base(content)
        {
        }
    }
}
