using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// Writes bytes into a file, replacing it or appending to it.
  /// </summary>
  internal class FileStreamWriter : ByteSource2 {
    public FileStreamWriter(ConfigFile file) : this(file, false) { }
    public FileStreamWriter(ConfigFile file, bool append)
      : base(new FileStream(file.gD(), append ? FileMode.Append : FileMode.Create, FileAccess.Write)) { }
  }
}
