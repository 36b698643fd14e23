namespace dgp220t
{
	/// <summary>
	/// Server version: its Major and Minor numbers. d is 3.0, from which collections are
	/// listed with the listCollections command.
	/// </summary>
	internal sealed class ServerVersion
	{
		public static readonly ServerVersion d = new ServerVersion(3, 0);

		public int Major;

		public int Minor;

		public ServerVersion()
		{
		}

		public ServerVersion(int major, int minor)
		{
			Major = major;
			Minor = minor;
		}
	}
}
