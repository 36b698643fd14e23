namespace SharePointConnector
{
	///<summary>
	/// Passes response content to an <see cref="XmlStream"/>. Extends <see cref="ResponseDialect"/>.
	///</summary>
	internal class WriterAdapter: ResponseDialect
	{
		///<summary>
		/// Variable that holds the <see cref="XmlStream"/> of this <see cref="WriterAdapter"/>.
		///</summary>
		public XmlStream Output;

		public WriterAdapter() { }

		public WriterAdapter(ConnectionContext context): base(context) { }

		public override void CreateOutput()
		{
			base.CreateOutput();
		}

		///<summary>
		/// Method passes the content type to the <see cref="XmlStream"/> object.
		///</summary>
		/// <param name="contentType">Parameter representing the content type.</param>
		public override void SetContentType(string contentType)
		{
			Output.SetXml(contentType);
		}

		///<summary>
		/// Method initializes the <see cref="XmlStream"/> object from the <see cref="ConnectionContext"/> parameter.
		///</summary>
		/// <param name="context">Parameter representing the request context. See <see cref="ConnectionContext"/></param>
		public override void Initialize(ConnectionContext context)
		{
			LoadSettings(context);
			this.repeatPaths.L(this.subRepeatPaths);
			if (Output == null)
			{
				Output = new XmlStream(context);
			}
		}

		///<summary>
		/// Method passes an observer as result handler to the <see cref="XmlStream"/> object.
		///</summary>
		public override void RegisterObserver(object observer)
		{
			if (observer != null && observer is ResultReceiver)
			{
				Output.SetHandler((ResultReceiver)observer);
			}
		}

		///<summary>
		/// Method passes the repeat paths and the element map to the <see cref="XmlStream"/> object.
		///</summary>
		public override void WriteRecords()
		{
			Output.ConfigurePaths(this.repeatPaths);
			Output.SetPathMap(this.elementMap);
		}

		///<summary>
		/// Method passes the input characters to the <see cref="XmlStream"/> object.
		///</summary>
		public override void WriteChars(char[] buffer, int offset, int count)
		{
			Output.ParseChars(buffer, offset, count);
		}

		///<summary>
		/// Method closes the <see cref="XmlStream"/> object.
		///</summary>
		public override void Finish()
		{
			if (Output != null)
			{
				Output.CloseDocument();
			}
		}
	}
}
