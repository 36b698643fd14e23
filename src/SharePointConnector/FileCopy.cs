/*
 * Copies one file, the contents of a directory, or the files of a directory that match a wildcard,
 * through the file service in the context. Execute stores the inputs and the service in fields,
 * decides whether the source is a single file and prepares the destination or its parent. It then
 * calls CopyFile or CopyDirectory, which read those fields, so Execute must set them first. Every
 * copied file and every newly made directory adds an output row with source and destination.
 */
using System;
using System.IO;
namespace SharePointConnector
{
    internal class FileCopy: ICommand
    {
        /// <summary>
        /// Set by Execute on each run and read by CopyFile and CopyDirectory; a null mask copies
        /// every file.
        /// </summary>
        internal string sourcePath;
        internal string mask;
        internal bool isFile;
        internal bool force;
        internal bool recurse;
        internal ConnectionContext context;
        internal IConfigStore fileService;
        public string GetDescription() {
            return "<rsb:info desc='Copies a file or directory to the path specified.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=source desc='The name of the file to be copied.' required=true/><input name=destination desc='The name of the file after copying.' required=true/><input name=mask desc='The pattern that will be used to select the entries to be copied.' default='*'/><input name=recurse desc='Recursively copy files and directories. In this case the destination is assumed to be a directory.' values='false,true' defaul='false'/><output name=source desc='The full path of the source file.'/><output name=destination desc='The full path of the destination file.'/></rsb:info>";
        }
        public void Execute(ConnectionContext a) {
            this.context = a;
            this.isFile = false;
            // The description declares a default of true for force, so an empty input is taken
            // as true.
            string forceInput = a.zH("force");
            this.force = string.IsNullOrEmpty(forceInput) || ValueParser.b(forceInput);
            this.recurse = ValueParser.b(a.zH("recurse"));
            string text;
            string path;
            try {
                text = FileHelper.Transcode(a.zY(a.zH("source")), "utf-8");
                path = FileHelper.Transcode(a.zY(a.zH("destination")), "utf-8");
            } catch (Exception ex) {
                throw new ParseException("file:copy", FileHelper.GetMessage(ex));
            }
            this.mask = a.zH("mask");
            IConfigStore service = (FileServiceClient)a.zg("file.service");
            this.fileService = service;
            // The comparison is an exact string match of the two transcoded paths.
            if (text.Equals(path)) {
                FileHelper.Fail("The source path must be different from the destination.");
            }
            // A * or ? in the source marks a wildcard source: the part before the last
            // ConfigFile.e() becomes sourcePath and jlW of the full source becomes the mask. A
            // mask input other than null or * is therefore refused. isFile stays false, so such a
            // source always takes the directory branch.
            if (text.IndexOf('*') != -1 || text.IndexOf('?') != -1) {
                if (this.mask == null || this.mask.Equals("*")) {
                    this.sourcePath = text;
                    string text2 = this.sourcePath;
                    int num = text2.LastIndexOf(ConfigFile.e());
                    if (num != -1) {
                        this.sourcePath = text2.Substring(0, num);
                    }
                    try {
                        this.mask = service.jlW(text);
                    } catch (IOException)  {
                        throw new ParseException("file:copy", "Could not get source mask");
                    }
                } else {
                    FileHelper.Fail("Mask cannot be repeated both as part of the source path and as an input attribute.");
                }
            } else {
                this.sourcePath = text;
                try {
                    // A missing source throws an IOException so that the same catch reports it as
                    // not existing; only a type of file sets isFile.
                    if (!service.HasConfigValue(this.sourcePath, "")) {
                        throw new IOException();
                    }
                    if (service.GetConfigValue(this.sourcePath, "").Equals("file")) {
                        this.isFile = true;
                    }
                } catch (IOException) {
                    FileHelper.Fail("The source \"" + this.sourcePath + "\" specified in file copy does not exist.");
                }
            }
            // For a single file the destination is a file path. Its parent, cut at the last
            // ConfigFile.e(), is created with the f flag when it is missing and force is set, the
            // same call DirectoryCreate uses.
            if (this.isFile) {
                string text3 = path;
                int num2 = text3.LastIndexOf(ConfigFile.e());
                if (num2 != -1) {
                    text3 = text3.Substring(0, num2);
                }
                try {
                    if (!service.HasConfigValue(text3, "")) {
                        if (this.force) {
                            service.RemoveConfigValue(text3, "f");
                        } else {
                            FileHelper.Fail("The destination directory \"" + text3 + "\" does not exist.");
                        }
                    }
                    this.CopyFile(this.sourcePath, path);
                    return;
                } catch (IOException ex2) {
                    FileHelper.Fail(ex2, "Unable to copy file \"" + this.sourcePath + "\" to \"" + path + "\". Error: " + FileHelper.GetMessage(ex2) + ".");
                    return;
                }
            }
            try {
                // For a directory copy the destination must not be an existing file, and it is
                // created when missing if force is set.
                if (service.HasConfigValue(path, "") && service.GetConfigValue(path, "").Equals("file")) {
                    FileHelper.Fail("The source specfied can be one or more files which cannot be copied to a single file.");
                }
                if (!service.HasConfigValue(path, "")) {
                    if (this.force) {
                        service.RemoveConfigValue(path, "f");
                    } else {
                        FileHelper.Fail("The destination directory \"" + path + "\" does not exist.");
                    }
                }
                this.CopyDirectory(this.sourcePath, path);
            } catch (IOException ex3) {
                FileHelper.Fail(ex3, "Unable to copy directory \"" + this.sourcePath + "\" to \"" + path + "\". Error: " + FileHelper.GetMessage(ex3) + ".");
            }
        }
        private void CopyFile(string a, string b) {
            // An existing file at b is overwritten only with force. The IOException raised
            // otherwise reaches the catch in Execute and becomes a failure message.
            if (this.fileService.HasConfigValue(b, "")) {
                if (this.fileService.GetConfigValue(b, "").Equals("file")) {
                    if (!this.force) {
                        throw new IOException("Cannot overwrite existing file " + b);
                    }
                }
            }
            this.fileService.SaveConfigValue(a, b, "f");
            this.context.cO("source", a);
            this.context.cO("destination", b);
            this.context.cA(a, "File \"" + a + "\" was copied to \"" + b + "\" on " + FileHelper.GetTimestamp() + ".");
        }
        private void CopyDirectory(string a, string b) {
            // Entries of a are listed with mask *, so the mask filters files only. A subdirectory
            // missing at the target is created and reported even when recurse is false, so a
            // non-recursive copy still makes empty subdirectories; their contents are copied only
            // with recurse. Files are copied when mask is null or KeyFactory.yF returns true for
            // the entry's A value and the mask.
            FileEntry[] array = this.fileService.GetConfigEntries(a, "*", "all");
            int num = array.Length;
            for (int i = 0; i < num; i++) {
                FileEntry entry = array[i];
                string text = KeyFactory.yd(b, entry.A);
                if (entry.N.Equals("dir")) {
                    if (!this.fileService.HasConfigValue(text, "")) {
                        this.fileService.RemoveConfigValue(text, "f");
                        this.context.cO("source", entry.g);
                        this.context.cO("destination", text);
                        this.context.cA(entry.g, "Directory \"" + entry.g + "\" was copied to \"" + text + "\" on " + FileHelper.GetTimestamp() + ".");
                    }
                    if (this.recurse) {
                        this.CopyDirectory(entry.g, text);
                    }
                } else {
                    if (entry.N.Equals("file")) {
                        if (this.mask == null || KeyFactory.yF(entry.A, this.mask)) {
                            this.CopyFile(entry.g, text);
                        }
                    }
                }
            }
        }
    }
}
