namespace SharePointConnector
{
	/// <summary>Where a dialect's rows go: the request context; GetError is the error met while writing them.</summary>
	internal class OutputSink
	{
		private readonly ConnectionContext context;

		private System.Exception error;

		public OutputSink(ConnectionContext context)
		{
			this.context = context;
		}

		public System.Exception GetError()
		{
			return error;
		}
	}
}
