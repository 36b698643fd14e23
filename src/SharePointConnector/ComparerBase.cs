using System;
using EvdeFen.Sql;

namespace SharePointConnector
{
	/// <summary>
	/// A named list of metadata items: x(i) by index and o(name) by the name jSV gives; a miss
	/// goes to jSB/jSg, which raise the subclass's error. Ql orders two items.
	/// </summary>
	internal abstract class ComparerBase<T>
	{
		protected internal ItemList<T> A;

		public ComparerBase(T[] items)
		{
			A = new ItemList<T>(items ?? new T[0]);
		}

		public int r()
		{
			return A.GetCount();
		}

		public T x(int index)
		{
			if (index < 0 || index >= A.GetCount())
			{
				jSB(index);
			}
			return A.Get(index);
		}

		public bool n(string name)
		{
			return Find(name) >= 0;
		}

		public T o(string name)
		{
			int i = Find(name);
			if (i < 0)
			{
				jSg(name);
			}
			return A.Get(i);
		}

		private int Find(string name)
		{
			for (int i = 0; i < A.GetCount(); i++)
			{
				if (AttributeMatcher.EqualsIgnoreCase(jSV(A.Get(i)), name))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>Ordinal order of two names; null sorts first.</summary>
		protected internal static int D(string a, string b)
		{
			return AttributeMatcher.NU(a, b);
		}

		/// <summary>
		/// Whether field g of item b passes the filter value d under comparison c; a null value
		/// passes every filter.
		/// </summary>
		protected internal virtual bool kc(T b, int c, string d, string g)
		{
			if (d == null)
			{
				return true;
			}
			string value = Qj(b, g);
			switch ((ComparisonType)c)
			{
				case ComparisonType.NOT_EQUAL:
					return !AttributeMatcher.EqualsIgnoreCase(value, d);
				case ComparisonType.LIKE:
					return AttributeMatcher.Jq(d, value, true);
				default:
					return AttributeMatcher.EqualsIgnoreCase(value, d);
			}
		}

		public abstract string Qk(int b, string c);

		public abstract string Qk(string b, string c);

		public abstract string[] QE(int b, string c);

		public abstract string[] jSP(string b);

		public abstract int Ql(T b, T c);

		protected internal abstract string jSV(T b);

		protected internal abstract string Qj(T b, string c);

		protected internal abstract void jSB(int index);

		protected internal abstract void jSg(string name);
	}
}
