/*
 * Type 15 event; BinlogReader keeps it and indexes PostHeaderLengths by event type to size table
 * ids.
 */
namespace SharePointConnector
{
	internal class FormatDescriptionEvent : BinlogEvent
	{
		public int BinlogVersion;

		public string ServerVersion;

		public int CreateTime;

		public int HeaderLength;

		public byte[] PostHeaderLengths;

		public FormatDescriptionEvent() : base(15)
		{
		}
	}
}
