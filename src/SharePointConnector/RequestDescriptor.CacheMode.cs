namespace SharePointConnector
{
    partial class RequestDescriptor
    {
        /// <summary>
        /// What a node is: a file (Enabled), a folder (Disabled), or not known (Default).
        /// </summary>
        internal enum CacheMode
        {
            Default,
            File,
            Folder,
            Enabled = File,
            Disabled = Folder
        }
    }
}
