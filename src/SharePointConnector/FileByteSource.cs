using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// A byte source reading a local file; a missing file throws FileNotFoundException.
    /// </summary>
    internal class FileByteSource : ByteSource2
    {
        public FileByteSource(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
        }

        public FileByteSource(LocalFile file) : this(file.ToString())
        {
        }
    }
}
