/*
 * Carries the settings for one query: o and x hold the db and col arguments, R holds the one flag,
 * s holds bShell (false in the three-argument form), and f is always 1. l and j start at 0, and h,
 * U and Q are left for callers to set.
 */
namespace dgp220t
{
	internal sealed class QueryRequest
	{
		public readonly string o;

		public readonly string x;

		public readonly bool R;

		public readonly bool s;

		public int l;

		public int j;

		public BsonWriter h;

		public readonly int f;

		public byte[] U = new byte[0];

		public byte[] Q = new byte[0];

		protected internal QueryRequest(string db, string col, bool one)
		{
			o = db;
			x = col;
			f = 1;
			R = one;
			s = false;
			l = 0;
			j = 0;
		}

		protected internal QueryRequest(string db, string col, bool one, bool bShell)
		{
			o = db;
			x = col;
			f = 1;
			R = one;
			s = bShell;
			l = 0;
			j = 0;
		}
	}

}
