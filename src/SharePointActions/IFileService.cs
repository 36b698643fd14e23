namespace SharePointActions
{
    /// <summary>
    /// The "file.service" of a procedure.
    /// </summary>
    internal interface IFileService
    {
        string GetFileName(string path);
    }
}
