/*
 * Streams one zip entry straight into the base decoder: TryReadChunk extracts the whole entry in
 * one call and returns false, meaning there are no further chunks.
 */
namespace SharePointConnector {
    internal sealed class EntryStreamReader : EntryExtractorBase {
        /*构造函数*/public EntryStreamReader(ZipPackage /*参数*/ archive) : base(archive) {
        }
        
        /*方法*/public override bool TryReadChunk() {
            Archive.ExtractEntry(entryName);
            return false;
        }
        
        /*方法*/public override void Finish() {
        }
    }
}
