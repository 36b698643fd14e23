using System;

namespace SharePointConnector {
    /// <summary>
    /// Base of the zip entry readers. It sets the archive to raise progress data instead of writing
    /// to disk and sends the entry's bytes through a 4096-byte decoder into the character sink.
    /// </summary>
    internal abstract class EntryExtractorBase : ZipCallbacks, TextParserBase {
        /*字段*/public ZipPackage Archive;
        /*字段*/protected string entryName;
        /*字段*/protected ICharSource sink;
        /*字段*/protected StreamingDecoder chunkDecoder;

        /*构造函数*/protected EntryExtractorBase(ZipPackage /*参数*/ archive) {
            Archive = archive;
            // These settings are sent before any entry is opened, so extraction reaches OnData as
            // chunks and no file is written.
            Archive.h("WriteToProgressEvent=true");
            Archive.h("WriteToFile=false");
        }
        
        /*方法*/public virtual void Open(string /*参数*/ entry) {
            // Registers this object to receive the archive's callbacks for the entry about to be
            // opened.
            Archive.D(this);
            entryName = entry;
            // A new decoder is made on each Open, so decoding state never carries over from one
            // entry to the next.
            chunkDecoder = new StreamingDecoder(4096, this);
        }
        
        /*方法*/public void SetSink(ICharSource /*参数*/ target) {
            sink = target;
        }
        
        /*方法*/public void WriteChars(char[] /*参数*/ data, int /*参数*/ offset, int /*参数*/ len) {
            sink.ReadChars(data, offset, len);
        }
        
        /*方法*/public void OnSheetBegin(int /*参数*/ totalBytes, string[] /*参数*/ entries) {
        }
        
        /*方法*/public virtual void OnData(byte[] /*参数*/ data, string /*参数*/ entry, long /*参数*/ bytesExtracted, int /*参数*/ bytesExtractedPercentage) {
            // Chunks that arrive before SetSink are dropped without notice.
            if (data != null && sink != null) try {
                chunkDecoder.Write(data, 0, data.Length);
            }
            catch (Exception ex) {
                // Rewrapping keeps the inner exception's message and sets the generic exception
                // type.
                throw new Exception(ex.Message, ex);
            }
        }
        
        /*方法*/public void OnNames(string[] /*参数*/ entries, bool[] /*参数*/ success) {
        }
        
        /*方法*/public void OnCell(string /*参数*/ zipName, int /*参数*/ totalEntriesToExtract, int /*参数*/ entriesExtracted, string /*参数*/ currEntry, bool[] /*参数*/ secAborted) {
        }
        
        /*方法*/public void OnRow(int /*参数*/ totalEntries, bool[] /*参数*/ cancelle) {
        }
        
        /*方法*/public virtual void Rewind(int /*参数*/ position) {
        }
        
        /*方法*/public abstract void Finish();
        
        /*方法*/public abstract bool TryReadChunk();
    }
}
