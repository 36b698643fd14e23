/*
 * Holds a cursor id, a remaining count and a request id, and renders them as colon-separated text
 * that the cursor classes pass to a page watcher. Calling R(true) adds a trailing mode marker, so
 * cursor 42, remaining 0 and request 7 give "42:0:7:CursorMode" instead of "42:0:7".
 */
using System.Security;

namespace dgp220t
{
	internal sealed class PageToken
	{
		private static readonly string CursorModeSuffix = "CursorMode";

		public bool t = false;

		public readonly long CursorId;

		public readonly int Remaining;

		public readonly int RequestId;

		public PageToken(long cursorId, int remaining, int requestId)
		{
			this.CursorId = cursorId;
			this.Remaining = remaining;
			this.RequestId = requestId;
		}

		public void R(bool cursorMode)
		{
			this.t = cursorMode;
		}

		public override string ToString()
		{
			string result;
			if (this.t)
			{
				result = this.CursorId + ":" + this.Remaining + ":" + this.RequestId + ":" + PageToken.CursorModeSuffix;
			}
			else
			{
				result = this.CursorId + ":" + this.Remaining + ":" + this.RequestId;
			}
			return result;
		}
	}
}
