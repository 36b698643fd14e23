using System.IO;
using System.IO.Compression;

namespace SharePointConnector {
    /// <summary>
    /// Writes entries into a zip archive.
    /// </summary>
    internal class ZipArchiveWriter : ZipCallbacks {
        private ZipPackage zip;

        private ByteSource2 input;

        public ZipArchiveWriter() {
            zip = new ZipPackage(this, new object());
            zip.SetOverwrite(true);
        }

        /// <summary>
        /// Set the stream the archive is read from.
        /// </summary>
        public void SetInputStream(ByteSource2 stream) {
            zip.e(stream);
            this.input = stream;
        }

        /// <summary>
        /// Close the input stream.
        /// </summary>
        public void CloseInput() {
            if (this.input != null) {
                try {
                    this.input.jkk();
                    this.input = null;
                } catch (IOException ioe) {
                    throw new EngineException(501, "Close input stream error:" +
                       ioe);
                }
            }
        }

        /// <summary>
        /// Set the CloseStreamAfterCompress option.
        /// </summary>
        public void SetCloseStreamAfterCompress(bool close) {
            if (close) {
                this.zip.h("CloseStreamAfterCompress=true");
            } else {
                this.zip.h("CloseStreamAfterCompress=false");
            }
        }

        /// <summary>
        /// Return the CloseStreamAfterCompress option value.
        /// </summary>
        public string GetCloseStreamAfterCompress() {
            return this.zip.h("CloseStreamAfterCompress");
        }

        /// <summary>
        /// Finish the writing process.
        /// </summary>
        public void Finish() {
            this.zip.Reset();
        }

        /// <summary>
        /// Save the archive to a file.
        /// </summary>
        public void SaveToFile(string fileName) {
            this.zip.SetArchiveFile(fileName);
            this.zip.ReadEntries();
        }

        /// <summary>
        /// Save the archive to a file with the WriteToFile option set.
        /// </summary>
        public void SaveAsFile(string fileName) {
            this.zip.h("WriteToFile=true");
            this.zip.SetArchiveFile(fileName);
        }

        /// <summary>
        /// Open a reader for an entry with progress events.
        /// </summary>
        public LineReaderBase CreateEntryWriter(string entryName) {
            this.zip.h("WriteToProgressEvent=true");

            DirectReader reader = new DirectReader(this.zip);

            reader.Open(entryName);

            return reader;
        }

        /// <summary>
        /// Add a file to the zip archive
        /// </summary>
        public void AddEntry(string entryName, byte[] data) {
            this.zip.f();

            // The entry added last is at the end, so its index is the entry count minus one.
            int index = this.zip.CountEntries() - 1;

            this.zip.C(index, entryName);
            this.zip.a(index, data);
        }

        /// <summary>
        /// Stop the events
        /// </summary>
        public void EndProgressEvents() {
            this.zip.h("WriteToProgressEvent=false");
            this.zip.i();
        }

        /// <summary>
        /// Set the name of the zip file.
        /// </summary>
        public void SetFileName(string fileName) {
            this.zip.J(fileName);
        }

        /// <summary>
        /// Write data as the single entry of the specified file.
        /// </summary>
        public void WriteEntry(string entryName, byte[] data) {
            this.zip.h("WriteToFile=true");
            this.zip.J(entryName);
            this.zip.q();
            this.zip.f();

            // Index 0 names the single entry of this file.
            int index = 0;

            this.zip.C(index, entryName);
            this.zip.a(index, data);
            this.zip.Append();
        }

        /// <summary> Returns true if the entry 'entryName' is found in the zip file; otherwise
        /// returns false.
        /// </summary>
        /// <param name="entryName">
        /// the name of the entry to search
        /// </param>
        public bool ContainsEntry(string entryName) {
            int entryCount = this.zip.CountEntries();

            for (int i = 0; i < entryCount; ++i) {
                if (this.zip.y(i).Equals(entryName)) {
                    return true;
                }
            }

            return false;
        }

        public void OnSaveStart(int index, bool[] cancel) {
        }

        public void OnSaveEnd(int index) {
        }

        public void OnEntryStart(string entryName, int index, int count, string path, bool[] cancel) {
        }

        public void OnEntryProgress(string[] entryNames, bool[] cancel) {
        }

        public void OnEntryNames(int count, string[] entryNames) {
            // Required but not used
        }

        public void OnData(byte[] data, string entryName, long offset, int length) {
            // Required but not used
        }
    }
}
