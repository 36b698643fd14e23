/*
 * Type 4 event; reading one sets BinlogReader's state to finished.
 */
namespace SharePointConnector
{
	internal class RotateEvent : BinlogEvent
	{
		public long Position;

		public string FileName;

		public int TrailingValue;

		public RotateEvent() : base(4)
		{
		}
	}
}
