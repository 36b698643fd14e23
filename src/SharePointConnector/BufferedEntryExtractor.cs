/*
 * Loads one named zip entry fully into memory during Open, then feeds it to the base class's chunk
 * decoder up to 4096 bytes per TryReadChunk call. OnData is overridden to append the extracted
 * bytes to a memory buffer instead of decoding them at once, so extraction and decoding happen in
 * separate steps. Open must run before TryReadChunk or ReadBytes. Once the buffer is drained it is
 * closed, and both methods then report the end.
 */
using System;
using System.IO;

namespace SharePointConnector {
    internal sealed class BufferedEntryExtractor : EntryExtractorBase {
        /*字段*/private MemoryStream buffer;
        /*字段*/private byte[] chunk = new byte[4096];

        /*构造函数*/public BufferedEntryExtractor(ZipPackage /*参数*/ archive) : base(archive) {
        }
        
        /*方法*/public override void Open(string /*参数*/ entry) {
            // The base Open stores the entry name and creates chunkDecoder, which ReadNextChunk
            // writes into later.
            base.Open(entry);
            int num = Archive.CountEntries();
            bool flag = false;
            for (int i = 0; i < num; i++) {
                string name = Archive.y(i);
                // Entry names are compared ignoring case; the first match is used and the loop
                // stops there.
                if (AttributeMatcher.EqualsIgnoreCase(entry, name)) {
                    Archive.w(i, Archive.T(i));
                    // The entry size must fit an int because it becomes the MemoryStream capacity
                    // below.
                    if (Archive.f(i) > 2147483647L) throw new Exception("The CXLSXStreamExtractor does not support the size is over than Int.MAX");
                    // The buffer must exist before ExtractEntry runs, because OnData ignores data
                    // while buffer is null.
                    buffer = new MemoryStream((int)Archive.f(i));
                    Archive.ExtractEntry(entry);
                    // Writing leaves the stream position at the end, so it is moved back to the
                    // start before anything is read.
                    Rewind(0);
                    flag = true;
                    break;
                }
            }
            // No entry matched after scanning every index, so the requested name is reported in
            // the exception.
            if (!flag) throw new Exception("The entry does not found. Entry:" + entry);
        }
        
        /*方法*/public override bool TryReadChunk() {
            return ReadNextChunk();
        }
        
        /*方法*/bool ReadNextChunk() {
            int num = -1;
            bool result;
            if (buffer != null && buffer.Length - buffer.Position > 0L) {
                // Takes the smaller of the remaining bytes and the chunk size. For example, a
                // 10000-byte entry is fed as 4096, 4096 and 1808 bytes, and the fourth call
                // returns false.
                num = (int)((buffer.Length - buffer.Position < chunk.Length) ? (buffer.Length - buffer.Position) : ((long)chunk.Length));
                buffer.Read(chunk, 0, num);
            }
            if (num != -1) {
                chunkDecoder.Write(chunk, 0, num);
                result = true;
            }
            else {
                // Closing sets buffer to null, so every later call also ends here and returns
                // false.
                CloseStream();
                result = false;
            }
            return result;
        }
        
        /*方法*/public override void Finish() {
            if (Archive != null) CloseStream();
        }
        
        /*方法*/public int ReadBytes(byte[] /*参数*/ target, int /*参数*/ offset, int /*参数*/ count) {
            if (buffer != null && buffer.Length - buffer.Position > 0L) {
                // Works like ReadNextChunk but copies into the caller's array. With 100 bytes left
                // and count 4096 it copies and returns 100; once nothing is left it returns -1.
                count = (int)((buffer.Length - buffer.Position < count) ? (buffer.Length - buffer.Position) : ((long)count));
                buffer.Read(target, offset, count);
            }
            else count = -1;
            return count;
        }
        
        /*方法*/public override void OnData(byte[] /*参数*/ data, string /*参数*/ entry, long /*参数*/ bytesExtracted, int /*参数*/ bytesExtractedPercentage) {
            if (buffer == null || data == null) return;
            // Data is only stored here, not decoded; decoding waits for TryReadChunk.
            buffer.Write(data, 0, data.Length);
        }
        
        /*方法*/public override void Rewind(int /*参数*/ position) {
            if (buffer == null) return;
            // Reading restarts from the beginning of the stored bytes.
            buffer.Seek(0L, SeekOrigin.Begin);
        }
        
        /*方法*/void CloseStream() {
            try {
                if (buffer != null) {
                    buffer.Close();
                    buffer = null;
                }
            }
            catch (Exception ex) {
                // A failure while closing is wrapped with its original exception as the inner
                // exception.
                throw new Exception("Closing CXLSXStreamExtractor is failed.", ex);
            }
        }
    }
}
