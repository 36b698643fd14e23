namespace SharePointConnector
{
	///<summary>
	/// Passes response content to an <see cref="ArrayAwareJsonWriter"/>. Extends <see cref="WriterAdapter"/>.
	///</summary>
	internal class SimpleWriterAdapter: WriterAdapter
	{
		public SimpleWriterAdapter() { }

		///<summary>
		/// Method initializes the <see cref="ArrayAwareJsonWriter"/> object from the <see cref="ActionContext"/> parameter.
		///</summary>
		/// <param name="context">Parameter representing the request context. See <see cref="ActionContext"/></param>
		public override void Initialize(ActionContext context)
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
