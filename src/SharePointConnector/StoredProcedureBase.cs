/*
 * Base class for procedure runners. The caller sets the query and parameters, then calls Execute
 * with a row limit, and each subclass implements Execute using the stored connection and these
 * fields.
 */
using System.Runtime.CompilerServices;
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal abstract class StoredProcedureBase
	{
		protected internal ConnectionContext2 connection;

		protected internal QueryParameterCollection parameters;

		protected internal SQLQuery query;

		public StoredProcedureBase(ConnectionContext2 conn)
		{
			connection = conn;
		}

		public abstract IResultSet Execute(int limit);

		public void SetParameters(QueryParameterCollection values)
		{
			parameters = values;
		}

		public void SetQuery(SQLQuery sqlQuery)
		{
			query = sqlQuery;
		}
	}
}
