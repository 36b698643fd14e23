/*
 * Shifts right with zero fill by casting to the unsigned type before shifting.
 */
namespace SharePointConnector
{
	internal sealed class BitShifts
	{
		public static int ShiftRightUnsigned(int a, int b)
		{
			return (int)((uint)a >> b);
		}

		public static long ShiftRightUnsignedLong(long a, int b)
		{
			return (long)((ulong)a >> b);
		}
	}
}
