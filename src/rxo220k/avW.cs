/*
 * Growable byte buffer that encodes strings with a chosen encoding name, UTF-8 by default. J
 * appends and grows the array when needed, while y, p, t and M(string) replace the content. M()
 * and B copy bytes out, and N decodes the content back to a string.
 */
using System;
using System.Text;

namespace rxo220k
{
	internal sealed class avW
	{
		private byte[] buffer;

		private int length;
		private string encoding = Encoding.UTF8.WebName;

		internal avW() 
		{
			buffer = new byte[256];
		}

		internal avW e(string enc)
		{
		encoding = enc;
		return this;
		}

		internal avW y(byte[] b, int start, int len)
		{
		// The existing array is reused only when it is strictly longer than len; otherwise avl.u
		// supplies a new one.
		if (buffer.Length > len)
		{
		Jly.N(b, start, buffer, 0, len);
		}
		else
		{
		buffer = avl.u(b, start, len);
		}

		length = len;
		return this;
		}

		internal avW p(byte[] buf, int len)
		{
		return y(buf, 0, len);
		}

		internal avW t(byte[] buf)
		{
		return this.p(buf, buf.Length);
		}

		internal avW M(string s)
		{
		return this.t(WnC.Wg(s, encoding));
		}

		internal avW l(string s)
		{
		return d(WnC.Wg(s, encoding));
		}

		internal avW d(byte[] buf)
		{
		return J(buf, 0, buf.Length);
		}

		internal avW J(byte[] buf, int off, int len)
		{
		if (buf != null)
		{
		// newLength is len minus off, so len acts as an end index here; d passes 0 and the full
		// length.
		int newLength = len - off;
		ensureCapacity(newLength);
		Jly.N(buf, off, buffer, length, newLength);
		length += newLength;
		}

		return this;
		}

		private void ensureCapacity(int i)
		{
		int newCapacity = length + i;
		if (buffer.Length < newCapacity)
		{
		// Grows to a quarter beyond what is needed: length 250 plus 20 needs 270, so the new array
		// holds 337.
		byte[] newBuffer = new byte[(int) (newCapacity + newCapacity / 4.0)];
		Jly.N(buffer, 0, newBuffer, 0, length);
		buffer = newBuffer;
		}
		}

		internal byte[] M()
		{
		byte[] array = new byte[length];
		Jly.N(buffer, 0, array, 0, length);
		return array;
		}

		internal byte[] B(int start, int end)
		{
		byte[] array = new byte[end - start];
		Jly.N(buffer, start, array, 0, end - start);
		return array;
		}

		internal int i()
		{
		int readableLen = length;
		return readableLen;
		}

		public string N()
		{
		try
		{
		return WnC.p(buffer, 0, length, encoding);
		}
		catch (Exception e)
		{
		throw new IDH("CustomByteBuffer2", WnC.vp(e), e);
		}
		}
	}
}
