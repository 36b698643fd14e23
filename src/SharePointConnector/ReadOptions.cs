/*
 * Per-reader settings: BatchSize rows per load, Skip rows after the start, MaxRows with -1 for no
 * cap, and Filter passed on as a dimension ref.
 */
namespace SharePointConnector
{
    internal sealed class ReadOptions
    {
        public int BatchSize = 1024;
        public int Skip;
        public int MaxRows = -1;
        public string Filter;
        public ReadFlags Options = new ReadFlags();
    }
}
