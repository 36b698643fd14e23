/*
 * Forwards calls to a Jlf field and makes reads forgiving: a returns an empty string for an
 * out-of-range index or a null entry, and x returns 0 whenever parsing fails.
 */
using System;

namespace rxo220k
{
	internal class avC
	{
		private readonly Jlf items = new Jlf();

		public string a(int i)
		{
		if (i < 0 || i >= this.items.N())
		{
		return "";
		}

		if (this.items.J(i) == null)
		{
		return "";
		}

		return this.items.J(i).ToString();
		}

		public int y(string s)
		{
		this.items.r(s);
		return 0;
		}

		public int f(int i)
		{
		this.items.K(i);
		return 0;
		}

		public int N(int index, string s)
		{
		this.items.B(s, index);
		return 0;
		}

		public int q()
		{
			return this.items.N();
		}

		public void M()
		{
		this.items.K(0);
		}

		public int x(int index)
		{
		int r = 0;
		try
		{
			// Out-of-range entries also give 0, since int.Parse rejects an empty string.
			r = int.Parse(a(index));
		}
		catch (Exception)
		{
			return 0;
		}
		return r;
		}
	}

}
