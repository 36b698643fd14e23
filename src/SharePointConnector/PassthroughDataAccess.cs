/*
 * Decides how a query runs on this connection. When the QueryPassthrough connection property is
 * set, as read by AttributeMatcher.gS, the query goes straight to the wrapped data access.
 * Otherwise a function-valued table named ExecSp runs through an LFo procedure, and one named
 * NativeQuery also goes to the wrapped access. Every other query goes through an LWP object.
 */
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal class PassthroughDataAccess : ProxyIDataAccess
	{
		public static string[] PassthroughFunctionNames = new string[2] { "ExecSp", "NativeQuery" };

		public PassthroughDataAccess(IDataConnection conn, IDataAccess dataAccess)
			: base(conn, dataAccess)
		{
		}

		public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int limit)
		{
			if (AttributeMatcher.gS(_connObj.GetConnectionProperty("QueryPassthrough"), false))
			{
				return base.ExecuteQuery(statement, parameters, limit);
			}
			SQLQuery query = statement.GetQuery();
			SqlTable sqlTable = null;
			// A query with no select part leaves sqlTable null and falls through to the LWP path.
			if (query.GetQuery().GetSelect() != null)
			{
				sqlTable = query.GetQuery().GetSelect().GetTable();
			}
			if (sqlTable != null && sqlTable.IsFunctionValueTable())
			{
				string name = sqlTable.GetName();
				if (AttributeMatcher.gh(name, "ExecSp"))
				{
					LFo procedure = new LFo((ConnectionContext2)_connObj);
					procedure.SetQuery(query);
					procedure.SetParameters(parameters);
					return procedure.Execute(limit);
				}
				if (AttributeMatcher.gh(name, "NativeQuery"))
				{
					return base.ExecuteQuery(statement, parameters, limit);
				}
			}
			// This path is also taken for a function-valued table whose name matches neither
			// ExecSp nor NativeQuery.
			LWP lWP = new LWP();
			lWP.p((ConnectionContext2)_connObj);
			lWP.jSQ(query.GetQuery());
			lWP.J(1);
			lWP.jWO();
			return lWP.jWd();
		}

		/// <summary>
		/// Returns true only for a function-valued table whose name AttributeMatcher.gc finds in
		/// PassthroughFunctionNames. A null table gives false.
		/// </summary>
		public static bool IsPassthroughTable(SqlTable table)
		{
			if (table != null && table.IsFunctionValueTable())
			{
				return AttributeMatcher.gc(PassthroughFunctionNames, table.GetName());
			}
			return false;
		}
	}
}
