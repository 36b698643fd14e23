namespace dgp220t
{
	/// <summary>
	/// Server version: j is the major and X the minor number. d is 3.0, from which collections are
	/// listed with the listCollections command.
	/// </summary>
	internal sealed class UeN
	{
		public static readonly UeN d = new UeN(3, 0);

		public int j;

		public int X;

		public UeN()
		{
		}

		public UeN(int major, int minor)
		{
			j = major;
			X = minor;
		}
	}
}
