using System;
using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// A path on the local file system and the questions asked about it.
  /// </summary>
  internal class LocalFile {
    private readonly string path;

    public LocalFile(string path) { this.path = path; }
    public LocalFile(string folder, string name) { this.path = Path.Combine(folder, name); }

    /// <summary>The separator between path segments.</summary>
    public static string Separator() { return Path.DirectorySeparatorChar.ToString(); }
    /// <summary>Creates an empty temporary file named with the prefix and suffix.</summary>
    public static LocalFile CreateTempFile(string prefix, string suffix) {
      string file = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + suffix);
      using (File.Create(file)) { }
      return new LocalFile(file);
    }

    /// <summary>The full path.</summary>
    public string GetFullPath() { return Path.GetFullPath(path); }
    /// <summary>The last segment of the path.</summary>
    public string GetName() { return Path.GetFileName(path); }
    /// <summary>True when a file or folder exists at the path.</summary>
    public bool Exists() { return File.Exists(path) || Directory.Exists(path); }
    /// <summary>True when a file exists at the path.</summary>
    public bool IsFile() { return File.Exists(path); }
    /// <summary>Creates the file when it does not exist; true when it was created.</summary>
    public bool CreateNewFile() {
      if (Exists()) return false;
      using (File.Create(path)) { }
      return true;
    }
    /// <summary>The file's length in bytes (0 when it does not exist).</summary>
    public long Length() { return File.Exists(path) ? new FileInfo(path).Length : 0; }
    public override string ToString() { return path; }
    /// <summary>True when the path is a directory.</summary>
    public bool IsDirectory() { return Directory.Exists(path); }
    /// <summary>The last write time in milliseconds since 1970 (UTC), 0 when the path does not exist.</summary>
    public long LastModified() {
      if (!Exists()) return 0;
      return (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }
    /// <summary>The names of the entries of the directory.</summary>
    public string[] List() {
      string[] entries = Directory.GetFileSystemEntries(path);
      for (int i = 0; i < entries.Length; i++) entries[i] = Path.GetFileName(entries[i]);
      return entries;
    }
  }
}
