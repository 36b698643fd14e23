namespace HubSpotConnector
{
    /// <summary>
    /// A file path: GetFileName gives its file name.
    /// </summary>
    internal class FilePath
    {
        private readonly string path;

        public FilePath(string path)
        {
            this.path = path;
        }

        public string GetFileName() => System.IO.Path.GetFileName(path);
    }
}
