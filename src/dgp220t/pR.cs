using System;
using System.Collections.Generic;
using System.Globalization;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// The engine's connection to one server: reads the connection settings (defaults from the
	/// xYx catalog), opens the session, describes tables and columns, and runs statements through
	/// the handler that fits each one. It is the data access of a MongoDBConnection's session.
	/// </summary>
	internal sealed class pR : Yp, IDataMetadata, IDataAccess
	{
		/// <summary>
		/// Each select column passes through these mappers in this order, so a mapper sees the
		/// output of the ones before it.
		/// </summary>
		private static readonly IFunctionMapper[] Mappers =
		{
			new LengthMapper(), new CharacterLengthMapper(), new CurDateMapper(), new CurTimeMapper(),
			new NowMapper(), new InsertMapper(), new RepeatMapper(), new TruncateMapper()
		};

		/// <summary>
		/// Property names match without regard to case, so "server" and "Server" are the same
		/// entry.
		/// </summary>
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Keys are compared without regard to case; Reset empties the cache.
		/// </summary>
		private readonly Dictionary<string, ColumnInfo[]> columnCache = new Dictionary<string, ColumnInfo[]>(StringComparer.OrdinalIgnoreCase);

		private readonly EngineSettings settings = new EngineSettings();

		private readonly ResultStore results = new ResultStore();

		private readonly zW written = new zW();

		private readonly DataTypeMapper types = new DelegatingDataTypeMapper(null);

		private ServerConnection session;

		public pR(IDictionary<string, string> connectionProperties)
		{
			string[] catalog = new xYx().Fc();
			// Each catalog entry spans 19 strings: the first is the property name and the fourth
			// its default value.
			for (int i = 0; i < catalog.Length; i += 19)
			{
				properties[catalog[i]] = catalog[i + 3];
			}
			// The given properties come after the defaults, so they override them.
			foreach (KeyValuePair<string, string> property in connectionProperties)
			{
				properties[property.Key] = property.Value;
			}
			// Settings are derived only after defaults and given values are merged;
			// SetConnectionProperty derives them again.
			ApplySettings();
		}

		private void ApplySettings()
		{
			// An empty Database keeps the current schema.
			settings.u = StringUtil.pv(GetConnectionProperty("Database")) ? settings.u : GetConnectionProperty("Database");
			settings.cpx = StringUtil.pv(GetConnectionProperty("PeriodsSeparator")) ? "." : GetConnectionProperty("PeriodsSeparator");
			settings.FlattenSeparator = StringUtil.pv(GetConnectionProperty("AttrNameDelimiter")) ? "_" : GetConnectionProperty("AttrNameDelimiter");
			settings.BatchSize = StringUtil.ww(GetConnectionProperty("Pagesize"), settings.BatchSize);
			settings.SampleSize = StringUtil.ww(GetConnectionProperty("RowScanDepth"), settings.SampleSize);
			settings.y = StringUtil.ws(GetConnectionProperty("SlaveOK"), settings.y);
			settings.cqh = StringUtil.ws(GetConnectionProperty("UseFindAPI"), settings.cqh);
			// A read preference of "primary", or none at all, is stored as an empty string.
			settings.cpv = StringUtil.wQ("primary", GetConnectionProperty("ReadPreference")) ? "" : GetConnectionProperty("ReadPreference") ?? "";
			settings.i = StringUtil.ws(GetConnectionProperty("AllowDiskUse"), settings.i);
			settings.l = StringUtil.ws(GetConnectionProperty("GenerateId"), settings.l);
			settings.D = StringUtil.ws(GetConnectionProperty("MultiUpdate"), settings.D);
			settings.f = StringUtil.ws(GetConnectionProperty("Upsert"), settings.f);
			settings.W = StringUtil.ws(GetConnectionProperty("SingleRemove"), settings.W);
			settings.cpy = StringUtil.ws(GetConnectionProperty("ContinueOnError"), settings.cpy);
			settings.cqq = StringUtil.ww(GetConnectionProperty("WriteConcern"), 0);
			// cqp is set only when the write concern is above zero.
			settings.cqp = settings.cqq > 0;
			settings.x = StringUtil.ws(GetConnectionProperty("WriteConcernJournaled"), settings.x);
			settings.cqr = StringUtil.ww(GetConnectionProperty("WriteConcernTimeout"), 0);
			// Only "IMPLICIT" gives NORMAL; any other value, or none, gives M.
			settings.cqj = StringUtil.wQ("IMPLICIT", GetConnectionProperty("ObjectIDFormat")) ? ObjectIdFormat.NORMAL : ObjectIdFormat.M;
			// Only "None" gives SINGLE; any other value, or none, gives MULTIPLE.
			settings.cqo = StringUtil.wQ("None", GetConnectionProperty("TypeDetectionScheme")) ? TypeDetectionScheme.SINGLE : TypeDetectionScheme.MULTIPLE;
			// Timeout is in seconds, 60 when unset, and is stored in milliseconds: 60 becomes
			// 60000. The field is static, so the connection that applied its settings last sets it
			// for all.
			ReplyReceiver.s = StringUtil.ww(GetConnectionProperty("Timeout"), 60) * 1000;
		}

		/// <summary>
		/// Connects to Server:Port, through the SSH server when UseSSH is set, over TLS when
		/// UseSSL is set, signs in as AuthMechanism (or AuthScheme) asks; the database named by
		/// Database must exist.
		/// </summary>
		public void Open()
		{
			session = new ServerConnection(Transport(), settings, StringUtil.ws(GetConnectionProperty("UseSSL"), false));
			// An AuthMechanism of NONE hands the choice to AuthScheme.
			string mechanism = StringUtil.wQ("NONE", GetConnectionProperty("AuthMechanism")) ? GetConnectionProperty("AuthScheme") : GetConnectionProperty("AuthMechanism");
			if (StringUtil.wQ("GSSAPI", mechanism))
			{
				session.Kerberos(new MongoDBDataProvider.Kerberos.KerberosAuthenticator(this));
			}
			else
			{
				session.Login(mechanism, GetConnectionProperty("AuthDatabase"), GetConnectionProperty("User"), GetConnectionProperty("Password"));
			}
			// Runs after sign-in; TestConnection runs the same check again.
			session.n(settings.u);
		}

		/// <summary>
		/// The code's transport, set from the SSH, SSL and Other properties.
		/// </summary>
		private MongoDBDataProvider.Kerberos.SecureTransport Transport()
		{
			// Port 27017 is used when Port is not set.
			MongoDBDataProvider.Kerberos.SecureTransport transport = new MongoDBDataProvider.Kerberos.SecureTransport(GetConnectionProperty("Server"), StringUtil.ww(GetConnectionProperty("Port"), 27017));
			if (StringUtil.ws(GetConnectionProperty("UseSSH"), false))
			{
				transport.UseTunnel(true);
				transport.SetTunnelHost(GetConnectionProperty("SSHServer"));
				transport.SetTunnelPort(StringUtil.ww(GetConnectionProperty("SSHPort"), 22));
				transport.SetTunnelUser(GetConnectionProperty("SSHUser"));
				transport.SetTunnelPassword(GetConnectionProperty("SSHPassword"));
				transport.SetTunnelServerFingerprint(GetConnectionProperty("SSHServerFingerprint"));
				string key = GetConnectionProperty("SSHClientCert");
				// A client certificate is set only in PUBLIC_KEY mode with a non-empty
				// SSHClientCert.
				if (StringUtil.wQ("PUBLIC_KEY", GetConnectionProperty("SSHAuthMode")) && !StringUtil.pv(key))
				{
					transport.SetTunnelCertificate(StringUtil.UU(key) ? 2 : 9, key, GetConnectionProperty("SSHClientCertPassword"), GetConnectionProperty("SSHClientCertSubject"));
				}
			}
			transport.ApplyConnectionSettings(this);
			transport.SetUseSsl(StringUtil.ws(GetConnectionProperty("UseSSL"), false));
			if (!StringUtil.pv(GetConnectionProperty("SSLServerCert")))
			{
				transport.SetSslAcceptServerCert(GetConnectionProperty("SSLServerCert"));
			}
			// Here the timeout stays in seconds, unlike ReplyReceiver.s.
			transport.SetTimeout(StringUtil.ww(GetConnectionProperty("Timeout"), 60));
			return transport;
		}

		public void Close()
		{
			if (session != null)
			{
				session.Dispose();
				// Clearing the field makes Close repeatable and makes IsOpen report false.
				session = null;
			}
		}

		public bool IsOpen()
		{
			return session != null && session.DS();
		}

		public ServerConnection Session()
		{
			return session;
		}

		public DataTypeMapper GetTypeMapper()
		{
			return types;
		}

		public ResultStore hD()
		{
			return results;
		}

		public zW hJ()
		{
			return written;
		}

		public ValueConverter hh()
		{
			return ValueConverter.Default;
		}

		public ValueConverter hw()
		{
			return ValueConverter.Default;
		}

		/// <summary>
		/// Runs one statement with its parameter values and gives its result; text starting with
		/// "db.", or any text when QueryPassthrough is set, is a shell query.
		/// </summary>
		public IResultSet Execute(string sql, QueryParameterCollection parameters)
		{
			string text = sql.Trim();
			if (IsShell(text))
			{
				Uxd shell = new Uxd(text);
				shell.V();
				UxV query = shell.n();
				StatementHandler handler = query.W().Mx() > 1 ? (StatementHandler)new UeF(this, session, query) : new UeW(this, session, query);
				return handler.DG();
			}
			SqlParser parsed = SqlParser.Parse(text);
			SqlStatement statement = parsed.GetStatement();
			// A null collection is replaced by an empty one at every use below. A marker with no
			// matching parameter keeps its parsed value, and a null value binds as SQL null.
			Bind(statement, parameters ?? new QueryParameterCollection());
			// An insert into a table whose name ends in "#TEMP", in any case, stays in this
			// connection's memory and is never sent to the server.
			if (statement is SqlInsertStatement && statement.GetTableName().EndsWith("#TEMP", StringComparison.OrdinalIgnoreCase))
			{
				return Keep((SqlInsertStatement)statement);
			}
			// The upsert path is taken only when the parser reports an upsert naming _id;
			// everything else goes through the handler of the parsed statement.
			IResultSet result = parsed.GetUpsert() != null && parsed.GetUpsert().GetColumnNames().Contains("_id")
				? Upsert(parsed.GetUpsert(), parameters ?? new QueryParameterCollection())
				: Handler(statement, parameters ?? new QueryParameterCollection()).DG();
			// Shell queries and #TEMP inserts return before this point, so they leave the column
			// cache as it is.
			if (!(statement is SqlSelectStatement))
			{
				// A write may add fields or collections: their columns are sampled anew.
				Reset();
			}
			return result;
		}

		/// <summary>
		/// UPSERT INTO: an update of the document with the row's _id, setting the other columns,
		/// that inserts the row when no document has that _id.
		/// </summary>
		private IResultSet Upsert(SqlInsertStatement insert, QueryParameterCollection parameters)
		{
			SqlUpdateStatement update = new SqlUpdateStatement(null);
			update.SetTable(insert.GetTable());
			foreach (SqlColumn column in insert.GetColumns())
			{
				if (column.GetColumnName() == "_id")
				{
					// The _id value becomes the match criteria; every other column becomes a field
					// to set.
					update.SetCriteria(new SqlCriteria(new SqlGeneralColumn("_id"), ComparisonType.EQUAL, column.GetValueExpr()));
				}
				else
				{
					update.GetColumns().Add(column);
				}
			}
			// The upsert flag is forced on only for this update, and the finally block restores it
			// even when the update throws.
			bool upsert = settings.f;
			settings.f = true;
			try
			{
				return Handler(update, parameters).DG();
			}
			finally
			{
				settings.f = upsert;
			}
		}

		/// <summary>
		/// Whether the text is a shell query: one starting with "db.", or any when QueryPassthrough
		/// is set.
		/// </summary>
		public bool IsShell(string sql)
		{
			// With QueryPassthrough on, every text is a shell query, plain SQL included.
			return StringUtil.ws(GetConnectionProperty("QueryPassthrough"), false) || sql.Trim().StartsWith("db.", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Keeps the inserted row in the connection's temporary table of that name, for a later
		/// INSERT ... SELECT from it.
		/// </summary>
		private IResultSet Keep(SqlInsertStatement insert)
		{
			NamedRow row = kie.s();
			foreach (SqlColumn column in insert.GetColumns())
			{
				// Values are kept as the strings of their evaluated expressions.
				row.Set(column.GetColumnName(), column.GetValueExpr().Evaluate().GetValueAsString(null));
			}
			// Rows are filed under the full table name, "#TEMP" included.
			results.O(insert.GetTableName(), row);
			// The result has no columns and one row, the kept one.
			MemoryResult kept = new MemoryResult(new ColumnInfo[0]);
			kept.s.Add(row);
			return new MemoryResultSet(kept);
		}

		/// <summary>
		/// A batch of DELETE statements sent as one command.
		/// </summary>
		public IBatchOperationMgr CreateBatch()
		{
			return new Utp(this, session);
		}

		private static void Bind(SqlStatement statement, QueryParameterCollection parameters)
		{
			foreach (SqlValueExpression marker in statement.GetParameterList())
			{
				QueryParameter parameter = mC.j(parameters, marker.GetParameterName() ?? "");
				if (parameter != null)
				{
					object value = parameter.GetOriginalValue();
					marker.UpdateValue(value == null ? SqlValue.GetNullValueInstance() : new SqlValue(parameter.GetDataType(), value, SqlValue.DEFAULTDATETIMEFORMATS));
				}
			}
		}

		private StatementHandler Handler(SqlStatement statement, QueryParameterCollection parameters)
		{
			if (statement is SqlSelectStatement)
			{
				SqlSelectStatement select = (SqlSelectStatement)statement;
				Rewrite(select);
				// The separator must come after the first character: with ".", "orders.items"
				// (index 6) is an array table, while ".items" (index 0) is not.
				if (select.GetTableName() != null && select.GetTableName().IndexOf(settings.cpx, StringComparison.Ordinal) > 0)
				{
					return new ArraySelectExecutor(this, session, select, parameters);
				}
				if (select.GetGroupBy().Size() > 0 || StatementUtil.R(select, StatementUtil.E))
				{
					// COUNT gets its own executor only when it is the sole column with no GROUP BY
					// and no HAVING; any other aggregate goes to AggregateExecutor.
					return select.GetColumns().Size() == 1 && StringUtil.wQ("COUNT", select.GetColumns().Get(0).GetColumnName()) && select.GetGroupBy().Size() == 0 && select.GetHavingClause() == null
						? (StatementHandler)new CountExecutor(this, session, select, parameters) : new AggregateExecutor(this, session, select, parameters);
				}
				if (StatementUtil.R(select, StatementUtil.cqy))
				{
					return new Uep(this, session, select);
				}
				if (!StatementUtil.f(select))
				{
					// The clone fetches only the plain fields, while the original select keeps its
					// function columns for FunctionSelectExecutor.
					SqlSelectStatement fields = (SqlSelectStatement)select.Clone();
					fields.SetColumns(MongoDriver.FunctionSelectExecutor.Fields(select.GetColumns(), new SqlCollection<SqlColumn>()));
					if (fields.GetColumns().Size() == 0)
					{
						// With no plain fields left, _id is selected so the inner query still
						// returns one row per document.
						fields.GetColumns().Add(new SqlGeneralColumn("_id"));
					}
					return new MongoDriver.FunctionSelectExecutor(this, session, select, Handler(fields, parameters));
				}
				// The find API is used when UseFindAPI is set or the server is 5.3 or later: 5.3
				// and 6.0 qualify, 5.2 does not.
				if (settings.cqh || settings.ServerVersion.Major > 5 || settings.ServerVersion.Major == 5 && settings.ServerVersion.Minor >= 3)
				{
					return new MongoDriver.CursorSelectExecutor(this, session, select, parameters);
				}
				return new UeL(this, session, select, parameters);
			}
			if (statement is SqlInsertStatement)
			{
				SqlInsertStatement insert = (SqlInsertStatement)statement;
				// INSERT ... SELECT is checked before the array-table test, so it never reaches
				// the array insert.
				if (insert.GetSelect() != null)
				{
					return new BatchInsertExecutor(this, session, insert);
				}
				if (insert.GetTableName().IndexOf(settings.cpx, StringComparison.Ordinal) > 0)
				{
					return new ArrayInsertExecutor(this, session, insert, parameters);
				}
				return new InsertExecutor(this, session, insert, parameters);
			}
			if (statement is SqlUpdateStatement)
			{
				return new MongoDriver.CountedUpdateExecutor(this, session, statement, parameters);
			}
			if (statement is SqlDeleteStatement)
			{
				return new MongoDriver.CountedDeleteExecutor(this, session, statement, parameters);
			}
			if (statement is SqlCreateTableStatement)
			{
				return new MongoDriver.CreateTableExecutor(this, session, statement);
			}
			if (statement is SqlDropStatement)
			{
				return new MongoDriver.SchemaCommandExecutor(this, session, statement);
			}
			if (statement is SqlCallSPStatement)
			{
				return Procedure(statement, parameters);
			}
			throw ErrorFormatter.R(null, "The query '{0}' is not supported.", statement.ToString());
		}

		/// <summary>
		/// The procedures: Eval (server-side JavaScript), InsertDocument (a JSON document into a
		/// collection), GetDocument (a document by _id), JsonQuery (a find with JSON filter and
		/// projection) and CreateSchema (a schema file of a collection).
		/// </summary>
		private StatementHandler Procedure(SqlStatement call, QueryParameterCollection parameters)
		{
			// A CALL without parameter markers takes its arguments from the value expressions of
			// its columns; each must be a SqlValueExpression or the cast throws.
			if (call.GetParameterList().Size() == 0)
			{
				SqlCollection<SqlValueExpression> arguments = new SqlCollection<SqlValueExpression>();
				foreach (SqlColumn argument in call.GetColumns())
				{
					arguments.Add((SqlValueExpression)argument.GetValueExpr());
				}
				call.SetParameterList(arguments);
			}
			// Procedure names match in any case.
			switch (call.GetTableName().ToUpperInvariant())
			{
			case "EVAL":
				return new MongoDriver.EvalExecutor(this, session, call, parameters);
			case "INSERTDOCUMENT":
				return new MongoDriver.GenericCommandExecutor(this, session, call, parameters);
			case "GETDOCUMENT":
				return new MongoDriver.GetDocumentExecutor(this, session, call, parameters);
			case "JSONQUERY":
				return new MongoDriver.JsonQueryCallExecutor(this, session, call, parameters);
			case "CREATESCHEMA":
				return new MongoDriver.SchemaFileExecutor(this, session, call, parameters);
			default:
				throw ErrorFormatter.R(null, "The procedure '{0}' does not exist.", call.GetTableName());
			}
		}

		/// <summary>
		/// Resolves the tables, expands * into the table's columns and maps scalar functions to
		/// their standard forms.
		/// </summary>
		private void Rewrite(SqlSelectStatement select)
		{
			List<Exception> errors = new List<Exception>();
			// Tables are resolved first, and the expansion of * then runs on the resolved
			// statement.
			new TableSchemaResolver(null, errors).hq(select, this);
			new AsteriskColumnExpander(null, errors, true).hq(select, this);
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			foreach (SqlColumn column in select.GetColumns())
			{
				SqlColumn mapped = column;
				foreach (IFunctionMapper mapper in Mappers)
				{
					if (mapper.lc(mapped))
					{
						mapped = (SqlColumn)mapper.lG(mapped);
					}
				}
				columns.Add(mapped);
			}
			select.SetColumns(columns);
		}

		public string GetCatalogName()
		{
			return "EvdeFen";
		}

		public string GetSchemaName()
		{
			return settings.u;
		}

		public HubSpotConnector.SchemaList<string> ListConnectionPropertyNames()
		{
			HubSpotConnector.SchemaList<string> names = new HubSpotConnector.SchemaList<string>();
			foreach (string name in properties.Keys)
			{
				names.Add(name);
			}
			return names;
		}

		public string GetConnectionProperty(string name)
		{
			string value;
			return properties.TryGetValue(name, out value) ? value : null;
		}

		public void SetConnectionProperty(string name, string value)
		{
			properties[name] = value;
			ApplySettings();
		}

		public CatalogInfo[] GetCatalogs()
		{
			return new CatalogInfo[] { new CatalogInfo(GetCatalogName()) };
		}

		public SchemaInfo[] GetSchemas(string catalog)
		{
			return new SchemaInfo[] { new SchemaInfo(GetCatalogName(), settings.u) };
		}

		/// <summary>
		/// The collections of a database (the default one without a schema), with the array tables
		/// when DataModel is RELATIONAL; a table name picks one.
		/// </summary>
		public TableInfo[] GetTables(string catalog, string schema, string table)
		{
			UtU lister = UtU.T(GetConnectionProperty("DataModel"));
			lister.Q(session);
			// An empty schema means the connection's database.
			lister.H(StringUtil.pv(schema) ? settings.u : schema);
			lister.U(GetCatalogName());
			List<TableInfo> tables = new List<TableInfo>();
			foreach (TableInfo info in lister.Db())
			{
				// An empty table name lists every table; otherwise only names matching it are
				// kept.
				if (StringUtil.pv(table) || StringUtil.wQ(table, info.GetTableName()))
				{
					tables.Add(info);
				}
			}
			return tables.ToArray();
		}

		public TableInfo[] GetViews(string catalog, string schema, string view)
		{
			List<TableInfo> views = new List<TableInfo>();
			foreach (TableInfo info in new UNH(session, GetCatalogName()).DK(StringUtil.pv(schema) ? settings.u : schema))
			{
				if (StringUtil.pv(view) || StringUtil.wQ(view, info.GetTableName()))
				{
					views.Add(info);
				}
			}
			return views.ToArray();
		}

		/// <summary>
		/// The columns sampled from a collection, or from the elements of an array table; kept
		/// until a statement other than a SELECT runs.
		/// </summary>
		public ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			string database = StringUtil.pv(schema) ? settings.u : schema;
			// The newline keeps the two parts apart: "shop" and "orders" give "shop\norders".
			string key = database + "\n" + table;
			ColumnInfo[] columns;
			if (!columnCache.TryGetValue(key, out columns))
			{
				// Array tables, named with the separator after the first character, are sampled by
				// UNR and collections by UNH.
				ColumnReader reader = table.IndexOf(settings.cpx, StringComparison.Ordinal) > 0 ? (ColumnReader)new UNR(session, GetCatalogName()) : new UNH(session, GetCatalogName());
				columns = reader.iy(database, table);
				// Whatever the reader returns is cached, an empty array included; a reader that
				// throws leaves nothing cached.
				columnCache[key] = columns;
			}
			return columns;
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			return new SpInfo[0];
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			return new SpParameterInfo[0];
		}

		public object GetDbOption(DbOptions option)
		{
			return null;
		}

		public void RegisterFunction(IFunction function)
		{
			throw new NotSupportedException("Functions can't be registered: the engine evaluates its built-in ones.");
		}

		public IFunctionResolver GetFunctionResolver(SqlStatement statement)
		{
			return null;
		}

		public ILogger GetLogger()
		{
			return null;
		}

		public ColumnInfo[] GetColumnMetadata(string catalog, string schema, string table)
		{
			return GetColumns(catalog, schema, table);
		}

		public TableInfo[] GetTableMetadata(string catalog, string schema, string table)
		{
			return GetTables(catalog, schema, table);
		}

		public TableInfo[] GetViewMetadata(string catalog, string schema, string table)
		{
			return GetViews(catalog, schema, table);
		}
	
		public IDataAccess GetNext()
		{
			return null;
		}

		public int GetIsolationLevel()
		{
			return 0;
		}

		public bool GetAutoCommit()
		{
			return true;
		}

		public TableInfo[] GetTables(string catalog, string schema, string table, string[] types)
		{
			List<TableInfo> tables = new List<TableInfo>(GetTables(catalog, schema, table));
			tables.AddRange(GetViews(catalog, schema, table));
			// A null type list keeps every table and view; otherwise the table type must match one
			// of the given types.
			return tables.FindAll(t => types == null || Array.Exists(types, type => StringUtil.wQ(type, t.GetTableType()))).ToArray();
		}

		public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table)
		{
			return new PrimaryKeyInfo[0];
		}

		public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int keyType)
		{
			return new ForeignKeyInfo[0];
		}

		public IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			return new IndexInfo[0];
		}

		public IDataStatement CreateStatement(SQLQuery query)
		{
			return new App.Licensing.JsonStatement(query);
		}

		public PreparedResult PrepareQuery(IDataStatement statement)
		{
			return null;
		}

		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int behavior)
		{
			// The original text is parsed again by Execute.
			return Execute(statement.GetQuery().GetQuery().GetOriginal(), parameters);
		}

		public void TestConnection()
		{
			// Requires Open to have run first, since session is null before it.
			session.n(settings.u);
		}

		public void Connect()
		{
			Open();
		}

		public void Disconnect()
		{
			Close();
		}

		public void Reset()
		{
			// Only the column cache is cleared; settings and the session are kept.
			columnCache.Clear();
		}

		/// <summary>
		/// Ignored: GetAutoCommit always reports true.
		/// </summary>
		public void SetAutoCommit(bool commit)
		{
		}

		public void BeginTransaction()
		{
			throw new NotSupportedException("MongoDB statements are not run in transactions.");
		}

		public void CommitTransaction()
		{
			throw new NotSupportedException("MongoDB statements are not run in transactions.");
		}

		public void RollbackTransaction()
		{
			throw new NotSupportedException("MongoDB statements are not run in transactions.");
		}

		public void SetIsolationLevel(int level)
		{
		}

		public void CancelQuery(IDataStatement statement)
		{
		}
	}
}
