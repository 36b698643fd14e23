namespace SharePointConnector {
    /// <summary>
    /// Keeps media files of a workbook archive so they can be
    /// written into another archive.
    /// </summary>
    internal class EmbeddedImages {
        /// <summary>
        /// The file names.
        /// </summary>
        private MessageList names;

        /// <summary>
        /// The file contents.
        /// </summary>
        private MessageList contents;

        /// <summary>
        /// Create the lists.
        /// </summary>
        public EmbeddedImages() {
            this.names = new MessageList(0);
            this.contents = new MessageList(0);
        }

        /// <summary>
        /// Checks if a file is present.
        /// </summary>
        public bool Contains(string name) {
            return !(-1 == this.IndexOf(name));
        }

        /// <summary>
        /// Read an entry of the archive and keep its contents.
        /// </summary>
        public void AddImage(ZipArchiveWriter archive, string path) {
            // Strip path
            string name = StringHelper.Substring(path, path.LastIndexOf("/") + 1);

            if (Contains(name)) {
                return;
            }

            if (!archive.ContainsEntry(path)) {
                return;
            }

            StreamPartWriter writer = new StreamPartWriter(archive.CreateEntryWriter(path).Session);
            writer.Open(path);
            writer.ReadNext();
            contents.Add(writer.GetBytes());
            names.Add(name);
            writer.Close();
        }

        /// <summary>
        /// Copy media files into the archive.
        /// </summary>
        public void WriteImages(ZipArchiveWriter archive) {
            for (int i = 0; i < names.o(); i++) {
                // Every kept file is written under xl/media in the target archive.
                archive.AddEntry("xl/media/" +
                   names.T(i),
                   (byte[]) contents.T(i));
            }
        }

        /// <summary>
        /// Find a media file.
        /// </summary>
        private int IndexOf(string name) {
            if (names.o() <= 0) {
                return -1;
            }

            for (int i = 0; i < names.o(); i++) {
                if (name.Equals(names.T(i))) {
                    return i;
                }
            }

            return -1;
        }
    }
}
