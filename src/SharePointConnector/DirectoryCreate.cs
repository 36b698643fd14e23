/*
 * Creates a directory through the file service found in the context and outputs its path and a
 * timestamp. Execute transcodes the path value, chooses the flags and rejects an empty path. It
 * then asks the service to create the directory and reports a failure if the service raises an
 * IOException.
 */
using System;
namespace SharePointConnector
{
    internal class DirectoryCreate: ICommand
    {
        public string GetDescription() {
            return "<rsb:info desc='Creates the directory specified by the path.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=path desc='The path of the directory to be created.' required=true/><output name=path desc='The directory created.'/><output name=cdate desc='The create date of the directory.'/></rsb:info>";
        }
        public void Execute(ConnectionContext a) {
            IConfigStore fileService = (FileServiceClient)a.zg("file.service");
            string text;
            try {
                // Any exception while reading or transcoding the path, including a null value
                // reaching Transcode, becomes a ParseException tagged file:MakeDir.
                text = FileHelper.Transcode(a.zY(a.zH("path")), "utf-8");
            } catch (Exception ex) {
                throw new ParseException("file:MakeDir", FileHelper.GetMessage(ex));
            }
            string text2 = "";
            // An empty force takes the declared default of true.
            string forceInput = a.zH("force");
            // The f flag is added when force is empty or ValueParser.b returns true for it;
            // otherwise text2 stays empty.
            if (string.IsNullOrEmpty(forceInput) || ValueParser.b(forceInput)) {
                text2 += "f";
            }
            if (text == null || text.Equals("")) {
                FileHelper.Fail("Directory could not be created because invalid path was specified.");
            }
            try {
                // An IOException from the service becomes a failure naming the path; Fail always
                // throws, so no output is written in that case.
                fileService.RemoveConfigValue(text, text2);
            } catch (System.IO.IOException ex2) {
                string text3 = FileHelper.GetMessage(ex2);
                FileHelper.Fail("Unable to create directory to \"" + text + "\". Error: " + text3 + ".");
            }
            a.cO("path", text);
            a.cO("cdate", FileHelper.GetTimestamp());
            a.cA("Directory creation.", "Directory \"" + text + "\" was created on " + FileHelper.GetTimestamp() + ".");
        }
    }
}
