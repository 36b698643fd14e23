namespace HubSpotConnector
{
    /// <summary>
    /// Big-endian integers in byte buffers: C writes the low count bytes of a value, vj reads them back.
    /// </summary>
    internal static class BinaryHelper
    {
        public static void C(long value, byte[] buffer, int offset, int count)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                buffer[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        public static long vj(byte[] buffer, int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | buffer[offset + i];
            return value;
        }
    }
}
