/*
 * Type 1 event; its BinlogVersion replaces the reader's version.
 */
namespace SharePointConnector
{
	internal class StartV3Event : BinlogEvent
	{
		public int BinlogVersion;

		public string ServerVersion;

		public int CreateTime;

		public StartV3Event() : base(1)
		{
		}
	}
}
