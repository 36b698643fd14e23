/*
 * Routes response parsing into an XmlStreamAggregate. Initialize creates the aggregate and loads
 * settings, WriteRecords hands it paths and maps, and WriteChars feeds text. Finish closes the
 * document. Each record the aggregate reports back through Advance increments resultCode and
 * pushes a record onto the context.
 */
namespace SharePointConnector
{
	internal class BufferedWriter: ResponseDialect, ResultReceiver
	{
		public XmlStreamAggregate Writer;

		public BufferedWriter() { }

		public BufferedWriter(ConnectionContext context): base(context) { }

		public override void SetContentType(string contentType)
		{
			Writer.SetXml(contentType);
		}

		public override void Initialize(ConnectionContext context)
		{
			Writer = new XmlStreamAggregate(context);
			LoadSettings(context);
		}

		public override void RegisterObserver(object observer)
		{
			if (observer != null && observer is ResultReceiver)
			{
				Writer.SetHandler((ResultReceiver)observer);
			}
		}

		public override void WriteRecords()
		{
			this.repeatPaths.L(this.subRepeatPaths);
			Writer.SetAggregatePaths(aggregateMap);
			Writer.SetPathMap(this.elementMap);
			// With exactly one repeat path, the aggregate is initialized on that path alone.
			// Otherwise the merged list is configured whole.
			if (this.repeatPaths.GetCount() == 1)
			{
				Writer.Initialize(this.repeatPaths.Get(0));
				return;
			}
			Writer.ConfigurePaths(this.repeatPaths);
		}

		public override void WriteChars(char[] buffer, int offset, int count)
		{
			Writer.ParseText(new string(buffer, offset, count));
		}

		public override void Finish()
		{
			if (Writer != null)
			{
				Writer.CloseDocument();
			}
		}

		public void Advance(ConnectionContext context)
		{
			resultCode++;
			context.PushRecord();
		}
		void ResultReceiver.jjP(ConnectionContext context) { Advance(context); }
	}
}
