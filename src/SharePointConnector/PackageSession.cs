/*
 * Owns one ZipPackage, opened from a file path or a stream, and hands out part readers that all
 * work over that same archive and share one lock object. Most readers get a fresh
 * EntryStreamReader. A sheet reader instead gets a BufferedEntryExtractor that has already loaded
 * its entry. The package is given this object as its callback target, but every callback here is
 * empty.
 */
using System.IO;

namespace SharePointConnector {
    internal sealed class PackageSession : ZipCallbacks {
        /*构造函数*/public PackageSession(object /*参数*/ lockObject) {
            syncRoot = lockObject;
            // The lock object passed in is kept so each reader created below gets the same one.
            archive = new ZipPackage(this, lockObject);
        }
        
        /*方法*/public void OpenArchive(string /*参数*/ path) {
            archive.SetArchiveFile(path);
            // ReadEntries is called after either way of opening, so it has to follow SetArchiveFile or e.
            archive.ReadEntries();
        }
        
        /*方法*/public void CloseArchive() {
            // archive is set to null afterwards, so a second call does nothing.
            if (archive != null) {
                archive.o();
                archive.Dispose();
                archive = null;
            }
        }
        
        /*方法*/public WorkbookSheetReader CreateSharedStrings() {
            // Returns a WorkbookSheetReader, not a shared-strings reader; callers elsewhere use
            // the names as they stand.
            return new WorkbookSheetReader(new EntryStreamReader(archive), syncRoot);
        }
        
        /*方法*/public TablePartReader CreateTableReader(string /*参数*/ sheetName, ItemList<string> /*参数*/ tablePaths) {
            return new TablePartReader(new EntryStreamReader(archive), syncRoot, sheetName, tablePaths);
        }
        
        /*方法*/public RelationshipsReader2 CreateSheetRelations(string /*参数*/ sheetNumber) {
            // The relationships path is built from the sheet number; for example, "3" gives
            // "xl/worksheets/_rels/sheet3.xml.rels".
            return new RelationshipsReader2(new EntryStreamReader(archive), syncRoot, "xl/worksheets/_rels/sheet" + sheetNumber + ".xml.rels");
        }
        
        /*方法*/public SheetReader CreateSheetReader(string /*参数*/ entry, IPageLayout /*参数*/ layout) {
            BufferedEntryExtractor extractor = new BufferedEntryExtractor(archive);
            // Open buffers the whole entry before the reader exists, so an unknown entry name
            // throws here rather than later.
            extractor.Open(entry);
            return new SheetReader(extractor, syncRoot, layout);
        }
        
        /*方法*/public SharedStringsReader2 CreateStyles() {
            return new SharedStringsReader2(new EntryStreamReader(archive), syncRoot);
        }
        
        /*方法*/public RelationshipsReader2 CreateWorkbookRelations() {
            return new RelationshipsReader2(new EntryStreamReader(archive), syncRoot);
        }
        
        /*方法*/public StylesReader2 CreateWorkbook() {
            return new StylesReader2(new EntryStreamReader(archive), syncRoot);
        }
        
        /*方法*/public void OpenStream(ByteSource2 /*参数*/ stream) {
            // The ByteSource2 is cast to Stream before being passed to the package.
            archive.e((Stream)stream);
            archive.ReadEntries();
        }
        
        /*方法*/public ZipPackage GetArchive() {
            return archive;
        }
        
        /*方法*/public void OnHeader(int totalBytes, string[] entries) {
        }
        
        /*方法*/public void OnData(byte[] data, string entry, long bytesExtracted, int bytesExtractedPercentage) {
        }
        
        /*方法*/public void OnNameList(string[] entries, bool[] success) {
        }
        
        /*方法*/public void OnCellEvent(string zipName, int totalEntriesToExtract, int entriesExtracted, string currEntry, bool[] secAborted) {
        }
        
        /*方法*/public void OnRowEvent(int totalEntries, bool[] cancelle) {
        }
        
        /*方法*/public void OnRewind(int position) {
        }
        
        /*字段*/ZipPackage archive;
        
        /*字段*/object syncRoot;
    }
}
