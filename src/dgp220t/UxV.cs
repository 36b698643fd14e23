namespace dgp220t
{
	/// <summary>
	/// Base for parsed commands; holds the dotted segments that came before the command.
	/// </summary>
	internal abstract class UxV
	{
		protected internal kiJ<string> s;

		protected internal UxV(kiJ<string> segs)
		{
			s = segs;
		}

		public kiJ<string> W()
		{
			kiJ<string> bRet = s;
			return bRet;
		}
	}

}
