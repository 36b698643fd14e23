using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SharePointConnector {
  /// <summary>
  /// The zip package component. It scans an archive (a file or a stream) into a list of entries,
  /// extracts an entry by sending its bytes to the registered ZipCallbacks in chunks, and writes
  /// entries: Append adds or replaces them in the archive, Compress writes a new archive from the
  /// list. Options are set as "Name=Value" through h.
  /// </summary>
  internal class ZipPackage : IDisposable {
    private sealed class Entry {
      public string Name;
      public string DecompressedName;
      public long Size;
      public byte[] Data;
      public string InputFile;
      public bool Pending;
    }

    private const int ChunkSize = 65536;
    private ZipCallbacks listener;
    private readonly List<Entry> entries = new List<Entry>();
    private readonly Dictionary<string, string> config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private string archivePath;
    private Stream archiveStream;
    private bool overwrite;

    public ZipPackage(ZipCallbacks listener, object syncRoot) {
      this.listener = listener;
      config["WriteToProgressEvent"] = "false";
      config["WriteToFile"] = "true";
      config["CloseStreamAfterCompress"] = "true";
    }

    /// <summary>Sets an option ("Name=Value", returns "") or returns its value.</summary>
    public string h(string option) {
      int eq = option.IndexOf('=');
      if (eq > 0) {
        config[option.Substring(0, eq).Trim()] = option.Substring(eq + 1).Trim();
        return "";
      }
      string value;
      return config.TryGetValue(option.Trim(), out value) ? value : "";
    }
    private bool Option(string name) { return AttributeMatcher.ToBoolean(h(name), false); }

    /// <summary>Registers the object that receives extracted bytes.</summary>
    public void D(ZipCallbacks callbacks) { listener = callbacks; }
    /// <summary>Allows replacing existing files.</summary>
    public void SetOverwrite(bool value) { overwrite = value; }

    /// <summary>The archive file.</summary>
    public void SetArchiveFile(string path) { archivePath = path; }
    /// <summary>The archive stream (read from, or written to when no file is set).</summary>
    public void e(Stream stream) { archiveStream = stream; }

    /// <summary>Reads the list of entries of the archive.</summary>
    public void ReadEntries() {
      entries.Clear();
      using (ZipArchive zip = OpenRead()) {
        if (zip == null) return;
        foreach (ZipArchiveEntry z in zip.Entries) {
          entries.Add(new Entry { Name = z.FullName, DecompressedName = z.FullName, Size = z.Length });
        }
      }
    }

    private ZipArchive OpenRead() {
      if (!AttributeMatcher.IsNullOrEmpty(archivePath)) {
        if (!File.Exists(archivePath)) throw new EngineException(501, "File not found: " + archivePath);
        return new ZipArchive(new FileStream(archivePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), ZipArchiveMode.Read, false);
      }
      if (archiveStream != null) {
        if (archiveStream.CanSeek) archiveStream.Position = 0;
        return new ZipArchive(archiveStream, ZipArchiveMode.Read, true);
      }
      return null;
    }

    // ---- the entry list
    public int CountEntries() { return entries.Count; }
    /// <summary>Adds an empty entry at the end of the list.</summary>
    public void f() { entries.Add(new Entry { Pending = true }); }
    /// <summary>The uncompressed size of entry index.</summary>
    public long f(int index) { return entries[index].Size; }
    public string y(int index) { return entries[index].Name; }
    public void C(int index, string name) { entries[index].Name = name; entries[index].DecompressedName = name; }
    public string T(int index) { return entries[index].DecompressedName; }
    public void w(int index, string name) { entries[index].DecompressedName = name; }
    /// <summary>The bytes entry index is written from.</summary>
    public void a(int index, byte[] data) { entries[index].Data = data; entries[index].Size = data == null ? 0 : data.Length; entries[index].Pending = true; }
    /// <summary>The file entry index is written from.</summary>
    public void n(int index, string path) { entries[index].InputFile = path; entries[index].Pending = true; }
    /// <summary>Empties the entry list.</summary>
    public void q() { entries.Clear(); }
    /// <summary>Empties the entry list and forgets the archive.</summary>
    public void Reset() {
      entries.Clear();
      archivePath = null;
    }

    /// <summary>Sends the bytes of an entry to the registered callbacks, in chunks (nothing when the archive has no such entry).</summary>
    public void ExtractEntry(string name) {
      using (ZipArchive zip = OpenRead()) {
        ZipArchiveEntry z = zip == null ? null : zip.GetEntry(name);
        if (z == null) return;
        long total = z.Length;
        long done = 0;
        using (Stream s = z.Open()) {
          byte[] buffer = new byte[ChunkSize];
          int read;
          while ((read = s.Read(buffer, 0, buffer.Length)) > 0) {
            byte[] chunk = new byte[read];
            Array.Copy(buffer, chunk, read);
            done += read;
            if (listener != null) listener.OnData(chunk, name, done, total == 0 ? 100 : (int)(done * 100 / total));
          }
        }
      }
    }

    /// <summary>Removes an entry from the archive file.</summary>
    public void J(string name) {
      using (ZipArchive zip = OpenUpdate()) {
        ZipArchiveEntry z = zip.GetEntry(name);
        if (z != null) z.Delete();
      }
      entries.RemoveAll(x => x.Name == name && !x.Pending);
    }

    /// <summary>Adds the pending entries to the archive, replacing entries of the same name.</summary>
    public void Append() {
      using (ZipArchive zip = OpenUpdate()) {
        foreach (Entry x in entries) {
          if (!x.Pending) continue;
          ZipArchiveEntry old = zip.GetEntry(x.Name);
          if (old != null) old.Delete();
          Write(zip, x);
          x.Pending = false;
        }
      }
    }

    /// <summary>Writes a new archive holding the entries of the list.</summary>
    public void i() {
      Stream target;
      bool close = true;
      if (!AttributeMatcher.IsNullOrEmpty(archivePath)) {
        if (File.Exists(archivePath) && !overwrite) throw new EngineException(514, "The specified file exists and Overwrite is set to False.");
        target = new FileStream(archivePath, FileMode.Create, FileAccess.Write);
      } else if (archiveStream != null) {
        target = archiveStream;
        if (target.CanSeek) target.SetLength(0);
        close = Option("CloseStreamAfterCompress");
      } else {
        throw new EngineException(507, "No archive file or stream is set.");
      }
      using (ZipArchive zip = new ZipArchive(target, ZipArchiveMode.Create, !close)) {
        foreach (Entry x in entries) {
          Write(zip, x);
          x.Pending = false;
        }
      }
    }

    private ZipArchive OpenUpdate() {
      if (!AttributeMatcher.IsNullOrEmpty(archivePath)) {
        return new ZipArchive(new FileStream(archivePath, FileMode.OpenOrCreate, FileAccess.ReadWrite), ZipArchiveMode.Update, false);
      }
      if (archiveStream != null) return new ZipArchive(archiveStream, ZipArchiveMode.Update, true);
      throw new EngineException(507, "No archive file or stream is set.");
    }

    private static void Write(ZipArchive zip, Entry x) {
      ZipArchiveEntry z = zip.CreateEntry(x.Name, CompressionLevel.Optimal);
      using (Stream s = z.Open()) {
        if (x.InputFile != null) {
          using (FileStream f = File.OpenRead(x.InputFile)) f.CopyTo(s);
        } else if (x.Data != null) {
          s.Write(x.Data, 0, x.Data.Length);
        }
      }
    }

    /// <summary>A stream over the uncompressed bytes of entry index.</summary>
    public ByteSource2 o(int index) {
      MemoryStream buffer = new MemoryStream();
      using (ZipArchive zip = OpenRead()) {
        ZipArchiveEntry z = zip.GetEntry(entries[index].Name);
        if (z == null) throw new EngineException(501, "The entry " + entries[index].Name + " was not found in the archive.");
        using (Stream s = z.Open()) s.CopyTo(buffer);
      }
      buffer.Position = 0;
      return new ByteSource2(buffer);
    }

    /// <summary>Closes the archive: forgets the stream (closing it when the options ask for it).</summary>
    public void o() {
      if (archiveStream != null && Option("CloseStreamAfterCompress")) archiveStream.Dispose();
      archiveStream = null;
    }
    public void Dispose() { entries.Clear(); }
  }
}
