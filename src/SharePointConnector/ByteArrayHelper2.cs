/*
 * Copies a bounded slice of a byte array, clamping start and length into range. It also wraps a
 * two-step AttributeMatcher conversion so that any failure surfaces as a ParseException.
 */
using System;
using System.Runtime.CompilerServices;


namespace SharePointConnector
{
	internal class ByteArrayHelper2
	{
		/// <summary>
		/// Bad bounds never throw: a 10-byte array with start 8 and length 5 gives a 2-byte copy,
		/// and null input gives the shared empty array.
		/// </summary>
		public static byte[] SafeSegment(byte[] b, int start, int length)
		{
			if (b == null)
				return EmptyBytes;
			if (start < 0)
				start = 0;
			else if (start > b.Length)
				start = b.Length;
			if (length < 0)
				length = 0;
			if (start + length > b.Length)
				length = b.Length - start;
			return CloneBytes(b, start, length);
		}//SafeSegment

		private static byte[] CloneBytes(byte[] b, int start, int length)
		{
			byte[] bb = new byte[length];
			ArrayUtil.p(b,start,bb,0,length);
			return bb;
		}//CloneBytes

		static internal byte[] ConvertSegment(byte[] inarray,int offset, int len)
		{
            try
            {

                return AttributeMatcher.fA(AttributeMatcher.JM(inarray, offset,len));
			}
            catch (Exception e)

            {
                throw new ParseException("Converter2", AttributeMatcher.GetMessage(e), e);
			}
		}//ConvertSegment

		public static byte[] EmptyBytes = new byte[0];
	}//ByteArrayHelper2
}
