namespace SharePointConnector
{
	///<summary>
	/// Writes response elements through a <see cref="ErrorHandler"/>. Extends from <see cref="ResponseDialect"/>.
	///</summary>
	internal class ElementWriter: ResponseDialect
	{
		///<summary>
		/// Variable that holds the <see cref="ErrorHandler"/> of this <see cref="ElementWriter"/>.
		///</summary>
		public ErrorHandler Writer;

		///<summary>
		/// Constructor initializes the <see cref="ElementWriter"/> object.
		///</summary>
		public ElementWriter() { }

		///<summary>
		/// Constructor initializes the <see cref="ElementWriter"/> object.
		///</summary>
		/// <param name="context">Parameter representing the request context. See <see cref="ConnectionContext"/></param>
		public ElementWriter(ConnectionContext context): base(context) { }

		///<summary>
		/// Method initializes the <see cref="ErrorHandler"/> object from the <see cref="ConnectionContext"/> parameter.
		///</summary>
		/// <param name="context">Parameter representing the request context. See <see cref="ConnectionContext"/></param>
		public override void Initialize(ConnectionContext context)
		{
			Writer = new ErrorHandler(context);
			Writer.K(true);
			Writer.G(false);
			LoadSettings(context);
			if (this.subRepeatPaths.GetCount() == 1)
			{
				Writer.D(this.subRepeatPaths.Get(0));
			}
			else
			{
				Writer.T(this.subRepeatPaths);
			}
			Writer.L(aggregateMap);
			Writer.a(delimitedMap);
		}

		///<summary>
		/// Method passes a <see cref="ResponseChunk"/> observer to the <see cref="ErrorHandler"/> object.
		///</summary>
		/// <param name="observer">Parameter representing the observer to register.</param>
		public override void RegisterObserver(object observer)
		{
			if (observer != null && observer is ResponseChunk)
			{
				Writer.v((ResponseChunk)observer);
			}
		}

		///<summary>
		/// Method passes the content type to the <see cref="ErrorHandler"/> object.
		///</summary>
		/// <param name="contentType">Parameter representing the content type.</param>
		public override void SetContentType(string contentType)
		{
			Writer.p(contentType);
		}

		///<summary>
		/// Method passes the element map and repeat paths to the <see cref="ErrorHandler"/> object.
		///</summary>
		public override void WriteRecords()
		{
			if (this.repeatPaths.GetCount() == 1)
			{
				Writer.D(this.elementMap, this.repeatPaths.Get(0), true);
				return;
			}
			Writer.y(this.elementMap, this.repeatPaths, true);
		}

		///<summary>
		/// Method converts the input parameters to string and passes it to the <see cref="ErrorHandler"/> object.
		///</summary>
		public override void WriteChars(char[] buffer, int offset, int count)
		{
			Writer.o(new string(buffer, offset, count));
		}

		///<summary>
		/// Method stores the result of the <see cref="ErrorHandler"/> object and finishes it.
		///</summary>
		public override void Finish()
		{
			if (Writer != null)
			{
				resultCode = Writer.K();
				Writer.D();
			}
		}
	}
}
