using System;

namespace SharePointConnector
{
    /// <summary>
    /// Told by a ConcurrentTransferQueue when each job has completed or failed.
    /// </summary>
    internal interface IJobListener
    {
        void OnJobCompleted(JobContext context, IJob job);
        void OnJobFailed(JobContext context, IJob job, Exception ex);
    }
}
