namespace HubSpotConnector
{
    /// <summary>
    /// Writes and reads a 64-bit integer in count bytes of a buffer.
    /// </summary>
    internal abstract class Int64BufferBase
    {
        public abstract void WriteInt64(long value, byte[] buffer, int offset, int count);

        public abstract long ReadInt64(byte[] buffer, int offset, int count);
    }
}
