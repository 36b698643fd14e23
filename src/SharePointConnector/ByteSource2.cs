using System;
using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// A byte stream the engine reads from or writes to, over another stream.
  /// </summary>
  internal class ByteSource2 : Stream {
    protected Stream stream;

    public ByteSource2(Stream stream) { this.stream = stream; }
    protected ByteSource2() { }

    /// <summary>Reads up to count bytes into buffer at offset; -1 at the end.</summary>
    public int D(byte[] buffer, int offset, int count) {
      int n = stream.Read(buffer, offset, count);
      return n == 0 && count > 0 ? -1 : n;
    }
    /// <summary>Writes count bytes of buffer from offset.</summary>
    public void e(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }
    /// <summary>Writes all of bytes.</summary>
    public void jEI(byte[] bytes) { stream.Write(bytes, 0, bytes.Length); }
    /// <summary>Flushes and closes the stream.</summary>
    public void jkk() {
      stream.Flush();
      stream.Dispose();
    }

    public override bool CanRead { get { return stream.CanRead; } }
    public override bool CanSeek { get { return stream.CanSeek; } }
    public override bool CanWrite { get { return stream.CanWrite; } }
    public override long Length { get { return stream.Length; } }
    public override long Position { get { return stream.Position; } set { stream.Position = value; } }
    public override void Flush() { stream.Flush(); }
    public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
    public override long Seek(long offset, SeekOrigin origin) { return stream.Seek(offset, origin); }
    public override void SetLength(long value) { stream.SetLength(value); }
    public override void Write(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }
    protected override void Dispose(bool disposing) {
      if (disposing && stream != null) stream.Dispose();
      base.Dispose(disposing);
    }
  }
}
