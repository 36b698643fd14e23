namespace dgp220t
{
	/// <summary>
	/// A refused SSH host key.
	/// </summary>
	internal sealed class kVF : xL
	{
		public kVF(string code, string message) : base(code, message)
		{
		}
	}
}
