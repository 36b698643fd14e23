namespace SharePointActions
{
    /// <summary>
    /// Streamed content handed to an action as "stream:content"; Read returns 0 at the end.
    /// </summary>
    internal interface IInputStream
    {
        int Read(byte[] buffer, int offset, int count);
    }
}
