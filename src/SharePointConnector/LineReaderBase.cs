/*
 * Base class for readers that receive an entry's bytes through ZipPackage callbacks and forward
 * text tokens to an IQuery sink. The constructor sets two options on the session, and Open passes
 * the reader to Session.D and records the entry name. OnData joins the bytes left from the last
 * chunk with the new data and hands each token cut by XmlChunkReader to LineSink.W.
 */
using System;

namespace SharePointConnector
{
	abstract class LineReaderBase : ZipCallbacks
	{
		public abstract void Close();
		public abstract bool ReadNext();

		internal ZipPackage Session;
		internal System.String FileName;
		internal IQuery LineSink;
		internal byte[] PendingBytes;

		internal LineReaderBase(ZipPackage session)
			: base()
		{
			Session = session;
			Session.h("WriteToProgressEvent=true");
			Session.h("WriteToFile=false");
		}

		public virtual void Open(System.String name)
		{
			Session.D(this);
			FileName = name;
		}

        public void SetSink(IQuery sink)
        {
            LineSink = sink;
        }

		public void NotifyIndex(int index, System.String[] values)
		{
		}

		public virtual void OnData(byte[] Data, System.String Name, long id, int size)
		{
			// Data that arrives before SetSink is dropped, and PendingBytes stays as it was.
			if (Data != null && LineSink != null)
			{
				byte[] buf = null;
				if (PendingBytes != null)
				{
					// For example, 10 leftover bytes and a 100-byte chunk make a 110-byte buffer
					// with the leftover bytes first.
					buf = new byte[Data.Length + PendingBytes.Length];
					System.Array.Copy(PendingBytes, 0, buf, 0, PendingBytes.Length);
					System.Array.Copy(Data, 0, buf, PendingBytes.Length, Data.Length);

					PendingBytes = null;
				}
				else
				{
					buf = Data;
				}

				XmlChunkReader bkk = new XmlChunkReader(buf);
				while (bkk.ReadToken())
				{
					System.String line = bkk.GetToken();
					// A null or empty token ends this chunk early; the reader's pending bytes are
					// still kept for the next call.
					if (line == null || line.ToCharArray().Length <= 0) break;

                    LineSink.W(line);
				}
				PendingBytes = bkk.GetPendingBytes();
			}
		}

		public void NotifyHeader(System.String[] names, bool[] flags)
		{
		}

		public void NotifyValue(System.String name, int row, int column, System.String value, bool[] flags)
		{
		}

		public void NotifyFlags(int index, bool[] flags)
		{
		}

		public void NotifyCount(int count)
		{
		}

	}
}
