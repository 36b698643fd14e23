/*
 * Row-change record for several event types; NewRows gets entries only for types 24 and 31.
 */
namespace SharePointConnector
{
	internal class RowsEvent : BinlogEvent
	{
		public long TableId;

		public int ColumnCount;

		public byte[] ExtraData;

		public ItemList<object[]> Rows;

		public ItemList<object[]> NewRows;

		public RowsEvent(int eventType) : base(eventType)
		{
		}
	}
}
