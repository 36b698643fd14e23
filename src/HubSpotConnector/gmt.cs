namespace HubSpotConnector
{
    /// <summary>
    /// A file path: q gives its file name.
    /// </summary>
    internal class gmt
    {
        private readonly string path;

        public gmt(string path)
        {
            this.path = path;
        }

        public string q() => System.IO.Path.GetFileName(path);
    }
}
