using System.Security;

namespace dgp220t
{
	/// <summary>
	/// Page resume token serialized as "cursor:remaining:request", with ":CursorMode" appended when
	/// the flag is set.
	/// </summary>
	internal sealed class UtY
	{
		private static readonly string CursorModeSuffix = "CursorMode";

		public bool t = false;

		public readonly long F;

		public readonly int L;

		public readonly int m;

		public UtY(long cursorId, int remaining, int requestId)
		{
			this.F = cursorId;
			this.L = remaining;
			this.m = requestId;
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
				// Example: cursor 42, remaining 0, request 7 in cursor mode gives
				// "42:0:7:CursorMode".
				result = this.F + ":" + this.L + ":" + this.m + ":" + UtY.CursorModeSuffix;
			}
			else
			{
				result = this.F + ":" + this.L + ":" + this.m;
			}
			return result;
		}
	}
}
