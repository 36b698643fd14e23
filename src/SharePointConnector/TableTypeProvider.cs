/*
 * Reports TABLE as the only table type and VIEW as the only view type, and subclasses may override
 * either list. The connection is only stored and handed back.
 */
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal class TableTypeProvider : ITableTypeExtension, ISupportConnection
	{
		private IDataConnection connection;

		public void SetConnection(IDataConnection conn)
		{
			connection = conn;
		}

		public IDataConnection GetConnection()
		{
			return connection;
		}

		public virtual string[] GetTableTypes()
		{
			return new string[1] { "TABLE" };
		}

		public virtual string[] GetViewTypes()
		{
			return new string[1] { "VIEW" };
		}
	}
}
