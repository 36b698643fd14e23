/*
 * Deletes a file, or a directory with everything beneath it, through the file service and adds an
 * output row for each entry removed. Execute checks that the path exists and reads its type. A
 * file is removed at once; a directory is first emptied by DeleteContents and then removed itself.
 * A type other than file or dir leaves everything in place and writes no output.
 */
using System.IO;
namespace SharePointConnector
{
    internal class FileDelete: ICommand
    {
        /// <summary>
        /// Set by Execute; DeleteContents and DeleteEntries look up the service and write their
        /// output rows through it.
        /// </summary>
        internal ConnectionContext context;
        public string GetDescription() {
            return "<rsb:info desc='Deletes a file or directory.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=file desc='The name of the file or directory to be deleted.' required=true/><output name=file desc='The name of the file or directory that got deleted.'/></rsb:info>";
        }
        public void Execute(ConnectionContext a) {
            this.context = a;
            IConfigStore service = (FileServiceClient)a.zg("file.service");
            string path;
            try {
                path = FileHelper.Transcode(a.zY(a.zH("file")), "utf-8");
            } catch (System.Exception ex) {
                throw new ParseException("file:delete", FileHelper.GetMessage(ex));
            }
            string text = "";
            try {
                // Fail throws a ParseException, which this catch (IOException) does not intercept,
                // so the not-found message reaches the caller unchanged.
                if (!service.HasConfigValue(path, "")) {
                    FileHelper.Fail("The specified file or directory \"" + path + "\" could not be found.");
                }
                text = service.GetConfigValue(path, "");
            } catch (IOException ex2) {
                throw new ParseException("file:delte", FileHelper.GetMessage(ex2));
            }
            if (text.Equals("file")) {
                try {
                    service.SetConfigSection(path, "");
                    a.cO("file", path);
                    a.cA("File delete.", "Deleted file \"" + path + "\".");
                    return;
                } catch (IOException) {
                    FileHelper.Fail("The specified file \"" + path + "\" could not be deleted.");
                    return;
                }
            }
            if (text.Equals("dir")) {
                this.DeleteContents(path);
                try {
                    service.SetConfigSection(path, "");
                    a.cO("file", path);
                    a.cA("Directory delete", "Deleted directory \"" + path + "\".");
                } catch (IOException) {
                    FileHelper.Fail("The specified directory \"" + path + "\" could not be deleted.");
                }
            }
        }
        /// <summary>
        /// Removes the files directly in a, then recurses into each subdirectory, then removes the
        /// subdirectories, so every directory is empty when SetConfigSection reaches it. For a
        /// holding file f and a subdirectory S with file g, removals run f, g, S, and Execute then
        /// removes a.
        /// </summary>
        private void DeleteContents(string a) {
            IConfigStore fileService = (FileServiceClient)context.zg("file.service");
            try {
                this.DeleteEntries(fileService.GetConfigEntries(a, "*", "file"));
                FileEntry[] array = fileService.GetConfigEntries(a, "*", "dir");
                for (int i = 0; i < array.Length; i++) {
                    FileEntry entry = array[i];
                    this.DeleteContents(entry.g);
                }
                this.DeleteEntries(fileService.GetConfigEntries(a, "*", "dir"));
            } catch (IOException ex) {
                throw new ParseException("file:delete", FileHelper.GetMessage(ex));
            }
        }
        private void DeleteEntries(FileEntry[] a) {
            IConfigStore fileService = (FileServiceClient)context.zg("file.service");
            // Each removed entry gets its own output row; a failed removal stops the loop with a
            // failure.
            for (int i = 0; i < a.Length; i++) {
                FileEntry entry = a[i];
                bool flag = entry.N.Equals("dir");
                try {
                    fileService.SetConfigSection(entry.g, "");
                    context.cO("file", entry.g);
                    context.cA(entry.g, "Deleted " + (flag ? "directory " : "file \"") + entry.g + "\".");
                } catch (IOException) {
                    FileHelper.Fail("The specified directory \"" + entry.g + "\" could not be deleted.");
                }
            }
        }
    }
}
