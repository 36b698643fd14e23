namespace EvdeFen.Sql{
	/// <summary>
	/// The verbosity levels ILogger.Log takes: a message is written when the log's verbosity is
	/// at least its level.
	/// </summary>
	public static class LogLevel{
		public const int Error = 1;
		public const int ERROR = Error;
		public const int Info = 2;
		public const int INFO = Info;
		public const int F = Info;
		public const int Verbose = 3;
		public const int R = Verbose;
		public const int Debug = 4;
	}
}
