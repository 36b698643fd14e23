/*
 * One page of cursor results: reply receiver t, rows a, request id R and cursor id n.
 */
using System.Security;

namespace dgp220t
{
	internal sealed class CursorPage
	{
		public ReplyReceiver t;

		public IRowTable a;

		public int R;

		public long n;
	}
}
