/*
 * Base event record: a fixed type code plus the header timestamp and server id.
 */
namespace SharePointConnector
{
	internal class BinlogEvent
	{
		public readonly int EventType;

		public int Timestamp;

		public int ServerId;

		public BinlogEvent(int eventType)
		{
			this.EventType = eventType;
		}
	}
}
