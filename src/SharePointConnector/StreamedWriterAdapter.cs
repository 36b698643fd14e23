namespace SharePointConnector
{
	///<summary>
	/// Passes response content to an <see cref="IndexedJsonWriter"/>. Extends <see cref="WriterAdapter"/>.
	///</summary>
	internal class StreamedWriterAdapter: WriterAdapter
	{
		public StreamedWriterAdapter() { }

		///<summary>
		/// Method initializes the <see cref="IndexedJsonWriter"/> object from the <see cref="ConnectionContext"/> parameter.
		///</summary>
		/// <param name="context">Parameter representing the request context. See <see cref="ConnectionContext"/></param>
		public override void Initialize(ConnectionContext context)
		{
			if (Output == null)
			{
				Output = new IndexedJsonWriter(context);
			}
			base.Initialize(context);
		}

		///<summary>
		/// Method passes the repeat paths to the <see cref="IndexedJsonWriter"/> object.
		///</summary>
		public override void WriteRecords()
		{
			Output.ConfigurePaths(this.repeatPaths);
		}
	}
}
