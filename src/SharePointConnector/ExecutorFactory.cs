/*
 * Builds readers over one shared ZipPackage, created with no callbacks and with the given context
 * object. Configure names the archive file and Attach hands a ByteSource2 to the package. Each
 * Create method wraps the package in a new DirectReader, except CreateRecordReader, which uses the
 * chunked StreamReader. Finish calls the package's o() and then disposes it.
 */
using System;
using System.IO;

namespace SharePointConnector
{
	class ExecutorFactory
	{

		public ExecutorFactory(System.Object C)
		{
			context = C;

			context_information = new ZipPackage((ZipCallbacks) null, C);
		}

		public void Configure(System.String S)
		{
			context_information.SetArchiveFile(S);
		}

		public void Finish()
		{
			context_information.o();
			context_information.Dispose();
		}

		public WorkbookReader CreateReader()
		{
			return new WorkbookReader(new DirectReader(context_information), context);
		}

		public WorksheetReader2 CreateRecordReader(System.String A, WorkbookReader B, RelationshipsReader C)
		{
			return new WorksheetReader2(new StreamReader(context_information), context, A, B, C);
		}

		public SharedStringsReader CreateWriter()
		{
			return new SharedStringsReader(new DirectReader(context_information), context);
		}

		public RelationshipsReader CreateCounter()
		{
			return new RelationshipsReader(new DirectReader(context_information), context);
		}

		public StylesReader CreateClearer()
		{
			return new StylesReader(new DirectReader(context_information), context);
		}

		public void Attach(ByteSource2 stream)
		{
			context_information.e(stream);
		}

		private ZipPackage context_information;
		private System.Object context;
	}
}
