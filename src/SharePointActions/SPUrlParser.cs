namespace SharePointActions
{
    /// <summary>
    /// A document address split into the site URL, the library and the file path inside it.
    /// </summary>
    internal class SPUrlParser
    {
        public string url;
        public string library;
        public string remotefile;
    }
}
