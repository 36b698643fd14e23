namespace HubSpotConnector
{
    /// <summary>
    /// Each override hands its arguments to BinaryHelper unchanged, with no checks of its own.
    /// </summary>
    internal sealed class Int64BufferAdapter : Int64BufferBase
    {

        public override void WriteInt64(long value, byte[] buffer, int offset, int count)
        {
            BinaryHelper.C(value, buffer, offset, count);
        }

        public override long ReadInt64(byte[] buffer, int offset, int count)
        {
            // Returns exactly what BinaryHelper.vj yields for this buffer, offset and count.
            long result = BinaryHelper.vj(buffer, offset, count);
            return result;
        }
    }
}
