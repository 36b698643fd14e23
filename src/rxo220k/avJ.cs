/*
 * Keeps editable text in a JWR buffer and offers replace, append, search, compare, trim, pad and
 * cut operations on it. Most reshaping edits compute a new string and feed it back through w,
 * which calls H(0) before appending, so the result fully replaces the old content.
 */
using System;

namespace rxo220k
{
	internal class avJ
	{
		private JWR buffer;

		public avJ()
		{
			this.buffer = new JWR();
		}

		public void w(string s)
		{
			this.buffer.H(0); // Clears the buffer
			if (!WnC.mU(s)) // Nothing to add if nothing is passed
			{
				this.buffer.zj(s);
			}
		}

		public void l(avJ o)
		{
			w(o.x());
		}

		public void o()
		{
			this.buffer.H(0); // Clears the buffer
		}

		public string x()
		{
			return this.buffer.ToString();
		}

		public int t()
		{
			return WnC.EC(this.buffer.ToString(), 0);
		}

		public byte[] c()
		{
			return toBytes(x());
		}

		public int w()
		{
			return this.buffer.w();
		}

		/// <summary>
		/// An empty prefix returns true; a prefix longer than the content returns false before any
		/// character is read.
		/// </summary>
		public bool S(string prefix)
		{
		if (prefix.Length > this.buffer.w())
		{
			return false;
		}

		for (int i = 0; i < prefix.Length; i++)
		{
		if (prefix[i] != this.buffer.J(i))
		{
			return false;
		}
		}

		return true;
		}

		public bool H(string suffix)
		{
		if (suffix.Length > this.buffer.w())
		{
			return false;
		}

		// diff is where the suffix would start: content of 10 and a suffix of 3 compare positions
		// 7 to 9 with suffix positions 0 to 2.
		int diff = this.buffer.w() - suffix.Length;

		for (int i = diff; i < this.buffer.w(); i++)
		{
		if (suffix[i - diff] != this.buffer.J(i))
		{
			return false;
		}
		}

		return true;
		}

		public void y() // trim does not handle tabs and returns
		{
			N(' ');
		}

		public void N(char c)
		{
		int startIndex = 0;
		// Counts the leading run of c: for "  ab " with c a space, startIndex ends at 2 and is
		// passed to lH.
		for (;startIndex < w() && M(startIndex) == c; startIndex++)
		{
		}
		this.lH(startIndex);

		// The end is scanned after lH has run, so w() and M read the new content; the endIndex > 0
		// guard stops at the start when every character is c.
		int endIndex = w();
		for (;endIndex > 0 && M(endIndex - 1) == c; endIndex--)
		{
		}
		lO(endIndex);
		}

		public void K() // does a trim
		{
			// string.Trim removes all whitespace, including tabs and line breaks, while y strips
			// only spaces.
			w(x().Trim());
		}

		public void B(string s)
		{
			this.buffer.zj(s);
		}

		public void x(int i)
		{
			this.buffer.zj(i.ToString());
		}

		public void f(long l)
		{
			this.buffer.zj(l.ToString());
		}

		public char M(int i)
		{
			return this.buffer.J(i);
		}

		public void e(char c)
		{
			this.buffer.zj(c);
		}

		public void t(int index)
		{
			w(JIt.g(this.buffer, index));
		}
		public void l(int start, int end)
		{
			w(JIt.i(this.buffer, start, end));
		}

		public bool u(string s)
		{
			return WnC.Eo(this.buffer.ToString(), s);
		}

		public bool V(string s)
		{
			return WnC.Ep(this.buffer.ToString(), s);
		}

		public int lw(string s)
		{
			return this.buffer.N(s);
		}

		public int V(string s, int from)
		{
			return this.buffer.p(s, from);
		}

		public int a(char ch, int from)
		{
			return this.buffer.p(ch + "", from);
		}

		public int ll(string s)
		{
			return this.buffer.o(s);
		}

		public int lS(char ch)
		{
			return this.ll(ch + "");
		}

		public string p()
		{
			return this.buffer.ToString().ToUpper();
		}

		public void i(string find, string replace)
		{
		// Only the index returned by buffer.N is used, so at most one range is replaced; a
		// negative index leaves the content unchanged.
		int idx = this.buffer.N(find);
		if (idx > -1)
		{
			this.buffer.r(idx, idx + find.Length, replace);
		}
		}

		public void lO(int length)
		{
			// Longer content goes to l(0, length); shorter content gets spaces appended, so 3
			// characters padded to 5 gain two.
			if (w() != length)
			{
			if (w() > length) // Remove from the end
			{
				l(0, length);
			}
			else // Pad the end
			{
			for (int i = w(); i < length; i++)
			{
				e(' ');
			}
			}
			}
		}

		public void lH(int l)
		{
			// The count is clamped to the content length before it reaches t.
			if (l > w())
			{
				l = w();
			}

			t(l);
		}

		/// <summary>
		/// Appends the bytes.
		/// </summary>
		/// <param name="s"> The new bytes value
		/// </param>
		public void lN(string s)
		{
			B(WnC.mF(s));
		}

		/// <summary>
		/// Appends the bytes as characters.
		/// </summary>
		/// <param name="s"> The new bytes value
		/// </param>
		public void lB(string s)
		{
			B(WnC.Nm(s));
		}

		private byte[] toBytes(string s)
		{
		byte[] b = new byte[s.Length];
		for (int i = 0; i < s.Length; i++)
		{
			// Each char is cast to a byte and keeps its low 8 bits, so the array has one byte per
			// character; c relies on this.
			b[i] = (byte) s[i];
		}

		return b;
		}

	}

}
