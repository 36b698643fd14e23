using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Base of the statement handlers: the connection (L), session (q), statement (b), settings (a),
	/// database (U) and table (x), plus the command builder (s), request (u), column reader (P)
	/// and reply parser factory (cqu) a handler sets up in DG.
	/// </summary>
	internal abstract class StatementHandler
	{
		protected internal readonly IDataConnection L;

		protected internal readonly ServerConnection q;

		protected internal readonly SqlStatement b;

		protected internal readonly QueryParameterCollection parameters;

		protected internal readonly EngineSettings a;

		protected internal readonly string U;

		protected internal readonly SqlTable x;

		protected internal CommandBuilder s;

		protected internal QueryRequest u;

		protected internal ColumnReader P;

		protected internal ReplyParserFactory cqu;

		protected internal StatementHandler(IDataConnection connection, ServerConnection session, SqlStatement statement, QueryParameterCollection parameters)
		{
			L = connection;
			q = session;
			b = statement;
			this.parameters = parameters;
			a = session.Y();
			x = statement == null ? null : statement.GetTable();
			U = x == null || StringUtil.pv(x.GetSchema()) ? a.u : x.GetSchema();
		}

		protected internal abstract IResultSet DG();
	}
}
