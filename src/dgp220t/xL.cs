using System;

namespace dgp220t
{
	/// <summary>
	/// Engine error carrying the name of the component that raised it.
	/// </summary>
	internal class xL : Exception
	{
		public readonly string Source2;

		public xL(string source, string message) : base(message)
		{
			Source2 = source;
		}

		public xL(string source, string message, Exception inner) : base(message, inner)
		{
			Source2 = source;
		}
	}
}
