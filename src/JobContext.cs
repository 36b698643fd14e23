/// <summary>
/// The thread a ConcurrentTransferQueue runs a job on, as its listener and the job see it.
/// </summary>
internal sealed class JobContext
{
    public JobContext()
    {
    }
}
