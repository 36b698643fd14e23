using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// Reads and writes local files for the operations (download targets, upload sources). The
    /// int every caller passes (2) is the caller's file-access kind; local files need no other.
    /// </summary>
    internal static class FileSaver
    {
        /// <summary>Writes data to path, replacing the file.</summary>
        public static void T(ConnectionContext context, byte[] data, string path, int kind)
        {
            File.WriteAllBytes(path, data);
        }

        /// <summary>Same as T.</summary>
        public static void Save(ConnectionContext context, byte[] data, string path, int kind)
        {
            T(context, data, path, kind);
        }

        /// <summary>Creates (or empties) path and returns a stream writing it.</summary>
        public static ByteSource2 h(ConnectionContext context, string path, int kind)
        {
            return new ByteSource2(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read));
        }

        /// <summary>Returns a stream reading path.</summary>
        public static ByteSource2 o(ConnectionContext context, string path, int kind)
        {
            return new FileByteSource(path);
        }

        /// <summary>Returns the bytes of path.</summary>
        public static byte[] K(ConnectionContext context, string path, int kind)
        {
            return File.ReadAllBytes(path);
        }
    }
}
