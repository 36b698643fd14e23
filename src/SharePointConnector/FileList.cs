/*
 * Lists files and directories under a path through the file service, adding one output row per
 * entry. Execute sets the type filter, the mask and the recurse flag in fields, splits a wildcard
 * path into a parent and a mask, and checks that the parent is an existing directory.
 * ListDirectory then walks that directory and AddEntries writes the rows.
 */
using System;
using System.IO;
namespace SharePointConnector
{
    internal class FileList: ICommand, IConnectionCommand
    {
        private ConnectionContext context;
        /// <summary>
        /// Both flags start true; a fileordir of files clears listDirs, dirs clears listFiles, and
        /// any other value keeps both.
        /// </summary>
        private bool listFiles = true;
        private bool listDirs = true;
        private bool recurse;
        private string mask = "*";
        public string GetDescription() {
            return "<rsb:info desc='Lists the files and directories in the specified path.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name='path' desc='The path whose directories and files will be listed.' default='.' required=true/><input name='mask' desc='The pattern that will be used for filtering the result entries.' default='*'/><input name='recurse' desc='To list entries recursively.' default='false' values='false,true'/><input name='fileordir' desc='To list only files or directories.' default='all' values='all,files,dirs'/><output name='fullname' desc='The full path of the file or directory in the current entry.'/><output name='name' desc='The name of the file or directory in the current entry.'/><output name='mtime' desc='The time at which the file or directory in the current entry was written to.'/><output name='ctime' desc='The time at which the file or directory in the current entry was created.'/><output name='atime' desc='The time at which the file or directory in the current entry was last read from or written to.'/><output name='attributes' desc='A list of attributes of the file or directory in the current entry.'/><output name='extension' desc='The extension of the entry.'/><output name='size' desc='The size of the file in bytes.'/><output name='isdir' desc='Whether the entry is a file or directory.'/></rsb:info>";
        }
        public void Execute(ConnectionContext a) {
            this.context = a;
            IConfigStore service = (FileServiceClient)a.zg("file.service");
            string path;
            try {
                path = FileHelper.Transcode(a.zY(a.zH("path")), "utf-8");
            } catch (Exception ex) {
                throw new ParseException("file:listDir", FileHelper.GetMessage(ex));
            }
            string text = a.zH("fileordir");
            if (text == null) {
                text = "";
            }
            if (text.Equals("files")) {
                this.listDirs = false;
            } else {
                if (text.Equals("dirs")) {
                    this.listFiles = false;
                }
            }
            this.mask = a.zH("mask");
            this.recurse = ValueParser.b(a.zH("recurse"));
            // A * or ? in the path moves its last segment into the mask and requires mask to be
            // null or *. The untranscoded path value is used: one trailing ConfigFile.e() is
            // dropped, then the text is split at the last one. For dir<S>*.txt, with <S> the value
            // of ConfigFile.e(), the listed path is zY of dir and the mask is *.txt. A path with
            // no separator fails.
            if (path.IndexOf('*') != -1 || path.IndexOf('?') != -1) {
                if (this.mask == null || this.mask.Equals("*")) {
                    string text2 = a.zH("path");
                    if (text2.EndsWith(ConfigFile.e())) {
                        text2 = text2.Substring(0, text2.Length - 1);
                    }
                    int num = text2.LastIndexOf(ConfigFile.e());
                    if (num != -1) {
                        path = a.zY(text2.Substring(0, num));
                        this.mask = text2.Substring(num + 1);
                    } else {
                        FileHelper.Fail("Can't find parent path and mask");
                    }
                } else {
                    FileHelper.Fail("Mask cannot be repeated both as part of the source path and as an input attribute.");
                }
            }
            try {
                // Fail throws a ParseException, which catch (IOException) does not intercept, so
                // these two messages reach the caller unchanged.
                if (!service.HasConfigValue(path, "")) {
                    FileHelper.Fail("The source path \"" + path + "\" specified does not exist.");
                } else {
                    if (!service.GetConfigValue(path, "").Equals("dir")) {
                        FileHelper.Fail("The source path \"" + path + "\" specified is not a valid directory.");
                    }
                }
                this.ListDirectory(path, service);
            } catch (IOException ex2) {
                FileHelper.Fail(ex2, "Unable to list directory \"" + path + "\". Error: " + FileHelper.GetMessage(ex2) + ".");
            }
        }
        public void SetParameters(JsonNodeBuilder a) {
        }
        /// <summary>
        /// Files are listed before directories at each level. Recursion finds subdirectories with
        /// mask *, so the mask filters output but not which directories are entered.
        /// </summary>
        private void ListDirectory(string a, IConfigStore b) {
            if (this.listFiles) {
                this.AddEntries(b.GetConfigEntries(a, this.mask, "file"));
            }
            if (this.listDirs) {
                this.AddEntries(b.GetConfigEntries(a, this.mask, "dir"));
            }
            if (this.recurse) {
                FileEntry[] array = b.GetConfigEntries(a, "*", "dir");
                if (array != null) {
                    for (int i = 0; i < array.Length; i++) {
                        FileEntry entry = array[i];
                        this.ListDirectory(entry.g, b);
                    }
                }
            }
        }
        private void AddEntries(FileEntry[] a) {
            if (a == null) {
                return;
            }
            for (int i = 0; i < a.Length; i++) {
                this.context.cO("name", a[i].A);
                this.context.cO("fullname", a[i].g);
                string value = "";
                // The extension runs from the last dot of the name value: report.tar.gz gives .gz,
                // .profile gives .profile, and a name without a dot gives an empty extension.
                int num = a[i].A.LastIndexOf('.');
                if (num >= 0) {
                    value = a[i].A.Substring(num);
                }
                this.context.cO("extension", value);
                this.context.cO("ctime", a[i].D);
                this.context.cO("atime", a[i].y);
                this.context.cO("mtime", a[i].f);
                this.context.cO("attributes", a[i].R);
                this.context.cO("size", a[i].N.Equals("file") ? ("" + a[i].Y) : "0");
                this.context.cO("isdir", a[i].N.Equals("dir") ? "true" : "false");
                this.context.cO("rss:guid", a[i].g + "-" + a[i].I);
                this.context.cA(a[i].g, a[i].A + (a[i].N.Equals("dir") ? " (directory)" : " (file)"));
            }
        }
    }
}
