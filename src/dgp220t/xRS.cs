namespace dgp220t
{
	/// <summary>
	/// Kerberos failure; p gives its code.
	/// </summary>
	internal sealed class xRS : xL
	{
		private readonly int code;

		public xRS(int code, string message) : base("Kerberos", message)
		{
			this.code = code;
		}

		public int p()
		{
			return code;
		}
	}
}
