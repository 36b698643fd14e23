/*
 * Flags handed to the context through SetOptions; only IncludeEmpty defaults to true.
 */
namespace SharePointConnector
{
    internal sealed class ReadFlags
    {
        public bool IncludeEmpty = true;
        public bool TrimValues;
        public bool ReadHeaders;
    }
}
