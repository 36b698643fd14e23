namespace SharePointConnector
{
	///<summary>
	/// Passes response content to an <see cref="ArrayAwareJsonWriter"/>. Extends <see cref="WriterAdapter"/>.
	///</summary>
	internal class SimpleWriterAdapter: WriterAdapter
	{
		public SimpleWriterAdapter() { }

		///<summary>
		/// Method initializes the <see cref="ArrayAwareJsonWriter"/> object from the <see cref="ConnectionContext"/> parameter.
		///</summary>
		/// <param name="context">Parameter representing the request context. See <see cref="ConnectionContext"/></param>
		public override void Initialize(ConnectionContext context)
		{
			if (Output == null)
			{
				Output = new ArrayAwareJsonWriter(context);
			}
			base.Initialize(context);
		}

		///<summary>
		/// Method passes the repeat paths to the <see cref="ArrayAwareJsonWriter"/> object.
		///</summary>
		public override void WriteRecords()
		{
			Output.ConfigurePaths(this.repeatPaths);
		}
	}
}
