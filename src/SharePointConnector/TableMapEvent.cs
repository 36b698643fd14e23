/*
 * Type 19 event, stored by TableId so later rows events can decode columns through ColumnTypes and
 * ColumnMetadata.
 */
namespace SharePointConnector
{
	internal class TableMapEvent : BinlogEvent
	{
		public long TableId;

		public int Flags;

		public string DatabaseName;

		public string TableName;

		public int[] ColumnTypes;

		public int[] ColumnMetadata;

		public byte[] NullBitmap;

		public TableMapEvent() : base(19)
		{
		}
	}
}
