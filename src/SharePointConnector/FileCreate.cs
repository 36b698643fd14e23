/*
 * Writes a text value to a file through the file service, either truncating or appending, and
 * outputs the path and a timestamp. Execute validates the name taken from the path and builds an
 * open-mode string. It then encodes the data and writes the bytes to the stream the service
 * returns from dW.
 */
using System;
using System.IO;
using System.Text;
namespace SharePointConnector
{
    internal class FileCreate: ICommand
    {
        private bool force;
        public string GetDescription() {
            return "<rsb:info desc='Creates a text file, and optionally writes to it.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=file desc='The name of the file to be created.' required=true/><input name=data desc='The data to be written in the file.' default=''/><input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/><input name=encoding desc='The encoding of the file.' default='UTF-8' /><output name=file desc='The full path of the file created.'/><output name=cdate desc='The creation date of the file.'/></rsb:info>";
        }
        public void Execute(ConnectionContext a) {
            string text;
            try {
                text = FileHelper.Transcode(a.zY(a.zH("file")), "utf-8");
            } catch (Exception ex) {
                throw new ParseException("file:create", FileHelper.GetMessage(ex));
            }
            IFileProvider fileService = (FileServiceClient)a.zg("file.service");
            string text2;
            try {
                // jlW of the full path gives the name checked below; a null, empty or . name is
                // refused.
                text2 = fileService.jlW(text);
            } catch (IOException ex2) {
                throw new ParseException("file:create", FileHelper.GetMessage(ex2));
            }
            // The description declares a default of true for force, so an empty input is taken
            // as true.
            string forceInput = a.zH("force");
            this.force = string.IsNullOrEmpty(forceInput) || ValueParser.b(forceInput);
            if (text2 == null || text2.Equals("") || text2.Equals(".")) {
                FileHelper.Fail("The file name specified \"" + text2 + "\" is not a valid file name.");
            }
            string text3 = a.zH("data");
            string text4 = a.zH("mode");
            string text5 = a.zH("encoding").ToUpper();
            if (text4 == null) {
                text4 = "";
            }
            bool flag = false;
            if (text4.Equals("truncate")) {
                flag = true;
            }
            bool flag2 = text4.Equals("append");
            // The mode string starts with w, gets + for append and then f for force. For mode
            // append with force empty it is w+f. For truncate with force false it is w, and the
            // third argument to dW is true. Any other mode, including empty, gives w or wf with
            // that argument false.
            string text6 = "w";
            if (flag2) {
                text6 += "+";
            }
            if (this.force) {
                text6 += "f";
            }
            try {
                // The data is turned into bytes with the encoding named by the upper-cased
                // encoding value before the stream is opened.
                byte[] bytes = Encoding.GetEncoding(text5).GetBytes(text3);
                ByteSource2 stream = (ByteSource2)fileService.dW(text, text6, flag);
                stream.jEI(bytes);
                stream.jkk();
            } catch (IOException ex3) {
                string text7 = FileHelper.GetMessage(ex3);
                FileHelper.Fail("Unable to write data to \"" + text + "\". Error: " + text7 + ".");
            }
            a.cO("file", text);
            a.cO("cdate", FileHelper.GetTimestamp());
            a.cA("File creation.", "File \"" + text + "\" was created on " + FileHelper.GetTimestamp() + ".");
        }
    }
}
