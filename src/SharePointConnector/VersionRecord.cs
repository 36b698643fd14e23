namespace SharePointConnector
{
    /// <summary>
    /// One version of a document as the Versions service lists it: version label, URL, author,
    /// size, comments and creation time.
    /// </summary>
    internal class VersionRecord
    {
        private string version = "";
        private string url = "";
        private string createdBy = "";
        private int size;
        private string comments = "";
        private string created = "";

        public string m() { return version; }
        public void U(string value) { version = value; }
        public string s() { return url; }
        public void r(string value) { url = value; }
        public string T() { return createdBy; }
        public void T(string value) { createdBy = value; }
        public int L() { return size; }
        public void p(int value) { size = value; }
        public string v() { return comments; }
        public void w(string value) { comments = value; }
        public string U() { return created; }
        public void x(string value) { created = value; }
    }
}
