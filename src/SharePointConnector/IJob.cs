namespace SharePointConnector
{
    /// <summary>
    /// One unit of work a ConcurrentTransferQueue runs on one of its threads (an uploaded part, a
    /// listing query).
    /// </summary>
    internal interface IJob
    {
        void Execute(JobContext context);
    }
}
