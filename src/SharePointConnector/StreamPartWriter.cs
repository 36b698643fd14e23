/*
 * Gathers the byte chunks passed to OnData into one in-memory buffer, which GetBytes returns as an
 * array. ReadNext makes one ExtractEntry call on the session for FileName and always returns
 * false, and any append failure is rethrown as EngineException.
 */
using System;



namespace SharePointConnector
{
	internal sealed class StreamPartWriter : LineReaderBase
	{
		private ByteBuilder buffer = new ByteBuilder();

		public StreamPartWriter(ZipPackage context) : base(context)
		{
		}

		public byte[] GetBytes()
		{
			return buffer.ToArray();
		}

		public override void OnData(byte[] data, string text, long offset, int length)
		{
			if (data != null)
			{
				try
				{
					buffer.AppendBytes(data);
				}
				catch (System.Exception ex)
				{
					throw new EngineException(ex);
				}
			}
		}

		public override bool ReadNext()
		{
			Session.ExtractEntry(FileName);
			return false;
		}

		public override void Open(string fileName)
		{
			base.Open(fileName);
		}

		public override void Close()
		{
			Session.D(null);
		}
	}
}
