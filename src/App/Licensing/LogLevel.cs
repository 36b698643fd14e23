namespace App.Licensing
{
	/// <summary>
	/// Verbosity levels of log messages; a message is written when its level is at most the
	/// connection's Verbosity.
	/// </summary>
	internal static class LogLevel
	{
		public const int Error = 1;
		public const int Info = 2;
		public const int Verbose = 3;
		public const int Debug = 4;
	}
}
