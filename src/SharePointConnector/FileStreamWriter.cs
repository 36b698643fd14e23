using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// Writes bytes into a file, replacing it or appending to it.
  /// </summary>
  internal class FileStreamWriter : ByteSource2 {
    public FileStreamWriter(LocalFile file) : this(file, false) { }
    public FileStreamWriter(LocalFile file, bool append)
      : base(new FileStream(file.GetFullPath(), append ? FileMode.Append : FileMode.Create, FileAccess.Write)) { }
  }
}
