using System;

namespace dgp220t
{
	/// <summary>
	/// Raised for an operation a reader does not support.
	/// </summary>
	internal sealed class keH : NotSupportedException
	{
		public keH(string message) : base(message)
		{
		}
	}
}
