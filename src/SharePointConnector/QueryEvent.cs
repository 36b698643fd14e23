/*
 * Type 2 event holding the Database and Statement strings read by ReadQueryEvent.
 */
namespace SharePointConnector
{
	internal class QueryEvent : BinlogEvent
	{
		public int ThreadId;

		public int ExecutionTime;

		public int ErrorCode;

		public string Database;

		public string Statement;

		public QueryEvent() : base(2)
		{
		}
	}
}
