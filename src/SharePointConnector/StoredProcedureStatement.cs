/*
 * Executes stored-procedure statements. It resolves the procedure name into a SqlTable, loads the
 * procedure's parameter metadata and matches the query's parameters to it. It then either runs the
 * call through IDataAccess.ExecuteQuery or, for names in internalProcedures, runs a ".rsb" entry
 * found through ResultCacheStore. State is cached lazily: procedureTable on first
 * GetProcedureTable, executionMode on first GetExecutionMode, and the four parameter lists
 * together in LoadParameterMetadata. ValidateProcedureExists runs at most once per instance. When
 * DbOptions.RebuildSPIntoCall is set, jWF rewrites SP or EXEC syntax into a CALL whose arguments
 * follow the procedure's input-parameter order, with NULL for any that are missing.
 */
namespace SharePointConnector
{
	using System;

	using EvdeFen.Sql;

	internal class StoredProcedureStatement : AdoStatement
	{
	  /// <summary>
	  /// Every parameter from the procedure metadata; set to an empty list in passthrough mode.
	  /// </summary>
	  protected internal StoredProcedureInfo AllParameters;

	  /// <summary>
	  /// Parameters of type 1, 4 or 2, in metadata order.
	  /// </summary>
	  protected internal StoredProcedureInfo InputParameters;

	  /// <summary>
	  /// Parallel to BoundExpressions: entry n describes the procedure parameter that expression n
	  /// binds; for EXEC statements it is the same object as InputParameters.
	  /// </summary>
	  protected internal StoredProcedureInfo BoundParameters;

	  protected internal ItemList<SqlValueExpression> BoundExpressions;

	  private SqlTable procedureTable;

	  /// <summary>
	  /// Set in a finally block, so a failed check also counts as done and is not repeated.
	  /// </summary>
	  private bool procedureValidated;

	  /// <summary>
	  /// -1 means not yet computed, 0 means an internal procedure and 1 means a normal call.
	  /// </summary>
	  private int executionMode = -1;

	  public StoredProcedureStatement()
	  {
		procedureValidated = false;
	  }

	  /// <summary>
	  /// LoadParameterMetadata fills all four lists in one pass, so calling any one of these
	  /// getters also loads the others.
	  /// </summary>
	  public StoredProcedureInfo GetAllParameters()
	  {
		if (AllParameters == null)
		{
		  LoadParameterMetadata();
		}
		return AllParameters;
	  }

	  public StoredProcedureInfo GetInputParameters()
	  {
		if (InputParameters == null)
		{
		  LoadParameterMetadata();
		}
		return InputParameters;
	  }

	  public StoredProcedureInfo GetBoundParameters()
	  {
		if (this.BoundParameters == null)
		{
		  LoadParameterMetadata();
		}
		return this.BoundParameters;
	  }

	  public ItemList<SqlValueExpression> GetBoundExpressions()
	  {
		if (BoundExpressions == null)
		{
		  LoadParameterMetadata();
		}
		return BoundExpressions;
	  }

	  /// <summary>
	  /// Parameters are validated and renamed before running. After a successful run, a procedure
	  /// listed in CreateSchemaProcedures also triggers gT.
	  /// </summary>
	  protected internal override IResultSet jWd()
	  {
		ValidateParameters();
		IResultSet rs;
		if (GetExecutionMode() == 0)
		{
		  rs = this.ExecuteInternalProcedure();
		}
		else
		{
		  IDataAccess da = i();
		  // The query is built once and reused on later runs; QueryAttachable queries get this
		  // statement passed to y.
		  if (jew == null || jex == null)
		  {
			SQLQuery Query = new SQLQuery(G, K(), null, null);
			jew = QW(da, Query);
			if (jew is QueryAttachable)
			{
			  ((QueryAttachable)jew).y(this);
			}
		  }
		  // Ensures a settings map exists before the SpName and DataMetadata entries are added on
		  // each run.
		  ValueMap<string, object> set = (ValueMap<string, object>) jew.GetQuery().GetSettings();
		  jew.GetQuery().SetSettings(set == null ? new ValueMap<string, object>() : set);
		  ((ValueMap<string, object>) jew.GetQuery().GetSettings()).MI("SpName", GetProcedureTable());
		  ((ValueMap<string, object>) jew.GetQuery().GetSettings()).MI("DataMetadata", this.q());
		  rs = da.ExecuteQuery(jew, k, C());
		  // A null result set is reported as the procedure not being found.
		  if (rs == null)
		  {
			throw MessageFormatter.D("ExecuteException", "The \"{0}\" Stored Procedure is not found.", new object[] {G.GetOriginal()});
		  }
		}
		if (IsCreateSchemaProcedure())
		{
		  try
		  {
			gT();
		  }
		  catch (Exception ex)
		  {
			// A failure here is only logged, so the result set is still returned.
			jeu.jE(3, LogModules.DA, "Resetting cache in CREATE SCHEMA procedure is failed. Error: " + AttributeMatcher.GetMessage(ex), new object[0]);
		  }
		}
		return rs;
	  }

	  protected internal override void jWE()
	  {
		base.jWE();
		if (jfe && !jeu.UW(LogLevel.R))
		{
		  throw MessageFormatter.D("SpStatement", "The provider does not allow the \"{0}\" operation.", new object[] {"EXECUTE"});
		}
		// The read-only check comes after the provider check, so a provider refusal is reported
		// first.
		if (jeu.SN("readonly", false) && !jeu.HJ())
		{
		  throw MessageFormatter.D("ExecuteException", "The read-only data source supports only SELECT queries.", new object[0]);
		}
	  }

	  protected internal override void jWF()
	  {
		if (IsQueryPassthrough())
		{
		  return;
		}
		SqlCallSPStatement s = null;
		// Only SP and EXEC forms are rebuilt, and only when RebuildSPIntoCall is set; other
		// statement types keep their parsed form.
		if (jeu.SQ(DbOptions.RebuildSPIntoCall, false) && G.GetStatementType() == StatementType.SP)
		{
		  s = BuildCallFromSp(jeu.a(), GetProcedureTable(), this.GetAllParameters(), k);
		}
		else if (jeu.SQ(DbOptions.RebuildSPIntoCall, false) && G.GetStatementType() == StatementType.EXEC)
		{
		  s = BuildCallFromExec(jeu.a(), GetProcedureTable(), this.GetAllParameters(), G.GetExec());
		}
		if (s != null)
		{
		  // The rewritten CALL keeps the original text, and any query that is already built is
		  // pointed at it so the next run executes the CALL form.
		  G = new SqlParser(G.GetOriginal(), s, StatementType.CALL);
		  if (jew != null)
		  {
			jew.GetQuery().SetQuery(G);
		  }
		}
		// Runs after the rewrite so the existence check sees the final procedure table.
		this.ValidateProcedureExists();
		// Each CALL argument found in BoundExpressions is replaced by a clone named from i(index)
		// on BoundParameters, with '@' added unless present; e.g. 'id' becomes '@id' and '@id'
		// stays.
		if (G.GetStatement() is SqlCallSPStatement)
		{
		  StoredProcedureInfo procedureParameterInfoList = GetBoundParameters();
		  ItemList<SqlValueExpression> parameterList = GetBoundExpressions();
		  SqlCollection<SqlValueExpression> callSPParameters = G.GetStatement().GetParameterList();
		  int i = 0;
		  while (i < callSPParameters.Size())
		  {
			SqlValueExpression callSPParameter = callSPParameters.Get(i);
			int index = parameterList.IndexOf(callSPParameter);
			if (index > -1)
			{
			  string pName = procedureParameterInfoList.i(index);
			  if (pName.StartsWith("@"))
			  {
				callSPParameters.Set(i, callSPParameter.Clone(pName));
			  }
			  else
			  {
				callSPParameters.Set(i, callSPParameter.Clone("@" + pName));
			  }
			}
			i++;
		  }
		}
	  }

	  /// <summary>
	  /// Internal procedures return 0 without consulting the base.
	  /// </summary>
	  public override int jWX()
	  {
		if (GetExecutionMode() == 0)
		{
		  return 0;
		}
		return base.jWX();
	  }

	  /// <summary>
	  /// Does nothing after the first call, and in passthrough mode the early return still marks
	  /// the procedure as validated.
	  /// </summary>
	  protected internal void ValidateProcedureExists()
	  {
		if (procedureValidated)
		{
		  return;
		}
		try
		{
		  if (IsQueryPassthrough())
		  {
			return;
		  }

		  if (jeu.SQ(DbOptions.ValidateStoredProcedure, jeu.SN("ValidateStoredProcedureParameters", false)))
		  {
			// A non-empty parameter list that is already loaded is taken as proof that the
			// procedure exists.
			if (AllParameters != null && AllParameters.r() > 0)
			{
			  return;
			}
			SqlTable storedProcedure = GetProcedureTable();
			ProcedureInfo resultSetMetadata = null;
			try
			{
			  // Lookup errors are swallowed, so a failed lookup and an empty result both end in
			  // the same "does not exist" error.
			  resultSetMetadata = jeu.T(storedProcedure.GetCatalog(), storedProcedure.GetSchema(), storedProcedure.GetName(), true);
			}
			catch (Exception)
			{
			}
			if (resultSetMetadata == null || resultSetMetadata.r() == 0)
			{
			  throw MessageFormatter.D("ExecuteException", "The procedure '{0}' does not exist.", new object[] {storedProcedure.GetName()});
			}
		  }
		}
		finally
		{
		  procedureValidated = true;
		}
	  }

	  /// <summary>
	  /// The result is cached even when it comes from a fallback. A callable statement supplies its
	  /// own table; otherwise the original text is parsed, and if parsing throws the whole original
	  /// text becomes the table name.
	  /// </summary>
	  protected internal virtual SqlTable GetProcedureTable()
	  {
		if (procedureTable != null)
		{
		  return procedureTable;
		}
		SqlTable table;
		if (G.GetCallable() != null)
		{
		  table = G.GetStatement().GetTable();
		}
		else
		{
		  try
		  {
			if (jeu.Ub(DbOptions.UseStoredProcedureIdentifiers))
			{
			  table = ProcedureNameParser.w(ProcedureNameParser.i(new SqlTokenizer(G.GetOriginal())));
			}
			else
			{
			  SqlTable st = ProcedureNameParser.p(new SqlTokenizer(G.GetOriginal()));
			  // Rebuilds the table from catalog, schema and name only.
			  table = new SqlTable(st.GetCatalog(), st.GetSchema(), st.GetName());
			}
		  }
		  catch (Exception)
		  {
			table = new SqlTable(G.GetOriginal());
		  }
		}
		return procedureTable = table;
	  }

	  /// <summary>
	  /// For each query parameter, a null entry fails with its position. A name starting with '?'
	  /// is matched against BoundParameters and any other name against the statement's expressions,
	  /// and a match renames the parameter to the procedure's name. With
	  /// ValidateStoredProcedureParameters set, the name must then also be found in AllParameters.
	  /// Nothing happens when k is null.
	  /// </summary>
	  protected internal virtual void ValidateParameters()
	  {
		if (IsQueryPassthrough())
		{
		  return;
		}
		SqlStatement statement = G.GetStatement();
		if (k != null)
		{
		  bool @checked = jeu.SN("ValidateStoredProcedureParameters", false);
		  for (int i = 0; i < k.Size(); i++)
		  {
			QueryParameter param = k.Get(i);
			if (param == null)
			{
			  throw MessageFormatter.D("ExecuteException", "Unable to bind the parameter: {0}.", new object[] {i});
			}
			SpParameterInfo p;
			string name = param.GetName();
			if (name != null && name.StartsWith("?"))
			{
			  p = FindBoundParameter(name, 1);
			}
			else if (statement != null)
			{
			  p = FindStatementParameter(name, 0);
			}
			else
			{
			  p = null;
			}
			if (p != null)
			{
			  param.SetName(p.GetParameterName());
			}
			if (@checked)
			{
			  name = param.GetName();
			  if (name != null)
			  {
				int index = name.IndexOf("#");
				if (index > -1)
				{
				  // Drops everything from the first '#'; e.g. '@id#2' becomes '@id', and delim
				  // becomes 1 because of the leading '@'.
				  name = name.Substring(0, (index) - (0));
				}
				int delim = 0;
				if (name.StartsWith("@"))
				{
				  delim = 1;
				}
				if (FindParameter(name, delim) == null)
				{
				  throw MessageFormatter.D("ExecuteException", "The parameter '{0}' does not exist.", new object[] {name});
				}
			  }
			}
		  }
		  if (G.GetStatement() != null)
		  {
			y(G, k, jeu.dV());
		  }
		}
	  }

	  /// <summary>
	  /// Linear search that returns the first match, or null. It passes 0 with the procedure's name
	  /// and delim with the given name.
	  /// </summary>
	  protected internal SpParameterInfo FindParameter(string name, int delim)
	  {
		StoredProcedureInfo parameters = this.GetAllParameters();
		for (int i = 0; i < parameters.r(); i++)
		{
		  SpParameterInfo @param = parameters.x(i);
		  if (AttributeMatcher.o(@param.GetParameterName(), 0, name, delim))
		  {
			return @param;
		  }
		}
		return null;
	  }

	  /// <summary>
	  /// Relies on BoundExpressions and BoundParameters being parallel: a match at index k returns
	  /// BoundParameters entry k. A match beyond that list's end is skipped and the search
	  /// continues.
	  /// </summary>
	  protected internal SpParameterInfo FindStatementParameter(string name, int delim)
	  {
		ItemList<SqlValueExpression> parameterList = GetBoundExpressions();
		for (int k = 0; k < parameterList.GetCount(); k++)
		{
		  if (AttributeMatcher.o((parameterList.Get(k)).GetParameterName(), 1, name, delim))
		  {
			StoredProcedureInfo parameters = GetBoundParameters();
			if (k < parameters.r())
			{
			  return parameters.x(k);
			}
		  }
		}
		return null;
	  }

	  /// <summary>
	  /// Same search as FindParameter, but over BoundParameters.
	  /// </summary>
	  protected internal SpParameterInfo FindBoundParameter(string name, int delim)
	  {
		StoredProcedureInfo parameters = GetBoundParameters();
		for (int i = 0; i < parameters.r(); i++)
		{
		  SpParameterInfo @param = parameters.x(i);
		  if (AttributeMatcher.o(@param.GetParameterName(), 0, name, delim))
		  {
			return @param;
		  }
		}
		return null;
	  }

	  /// <summary>
	  /// Compares the procedure name, ignoring case, against each configured entry with any ".rsb"
	  /// suffix removed; e.g. "MakeSchema.rsb" matches MakeSchema. A null option list gives false.
	  /// </summary>
	  private bool IsCreateSchemaProcedure()
	  {
		string[] createschemaprocedures = (string[]) jev.GetDbOption(DbOptions.CreateSchemaProcedures);
		if (createschemaprocedures != null)
		{
		  SqlTable sp = GetProcedureTable();
		  if (sp != null && sp.GetName() != null)
		  {
			for (int i = 0; i < createschemaprocedures.Length; i++)
			{
			  if (AttributeMatcher.EqualsIgnoreCase(sp.GetName(), StripScriptExtension(createschemaprocedures[i])))
			  {
				return true;
			  }
			}
		  }
		}
		return false;
	  }

	  /// <summary>
	  /// Computed once: 0 if the procedure name equals an internalProcedures entry ignoring case,
	  /// otherwise 1, including when there is no table.
	  /// </summary>
	  private int GetExecutionMode()
	  {
		if (-1 == executionMode)
		{
		  executionMode = 1;
		  SqlTable initProc = GetProcedureTable();
		  if (initProc != null)
		  {
			foreach (string item in internalProcedures)
			{
			  if (AttributeMatcher.EqualsIgnoreCase(item, initProc.GetName()))
			  {
				executionMode = 0;
			  }
			}
		  }
		}
		return executionMode;
	  }

	  /// <summary>
	  /// Fails if no name + ".rsb" entry exists. Parameters are passed as string values under
	  /// lowercased names, and the return is a result set built from an empty column array.
	  /// </summary>
	  private IResultSet ExecuteInternalProcedure()
	  {
		SqlTable procedure = GetProcedureTable();
		ResultCacheStore virtualStatement = new ResultCacheStore(jeu, null);
		CachedResult query = virtualStatement.o(procedure.GetName() + ".rsb", ResultCacheStore.g);
		if (query == null)
		{
		  throw MessageFormatter.D("ExecuteException", "The procedure '{0}' does not exist.", new object[] {procedure.GetName()});
		}
		PropertyDictionary args = new PropertyDictionary();
		if (k != null)
		{
		  for (int i = 0, size = k.Size(); i < size; i++)
		  {
			QueryParameter param = k.Get(i);
			args.J(param.GetName().ToLower(), param.GetValueAsString());
		  }
		}
		ResultWriter cmd = new ResultWriter();
		ConnectionContext req = virtualStatement.G(QueryBuilder.D(procedure.GetName(), args), cmd);
		virtualStatement.a(req, query);
		return new ResultSetFactory(jeu, null).w(new ColumnInfo[0], new ItemList<MessageList>()).T();
	  }

	  /// <summary>
	  /// Validation runs first; loading then happens only while AllParameters is null. In
	  /// passthrough mode, BoundParameters is built from J().GetParameters(), numbered from 1, and
	  /// the other three lists are left empty.
	  /// </summary>
	  protected internal virtual void LoadParameterMetadata()
	  {
		this.ValidateProcedureExists();
		if (AllParameters == null)
		{
		  if (IsQueryPassthrough())
		  {
			this.BoundParameters = new StoredProcedureInfo();
			int i = 1;
			foreach (PreparedParameterInfo p in J().GetParameters())
			{
			  SpParameterInfo spp = new SpParameterInfo(i++, p.Name, "", "", "", p.Name, p.Mode, p.Type, p.Size, p.Precision, p.Scale, p.IsNullable, false, null, null, null);
			  this.BoundParameters.h(spp);
			}
			AllParameters = new StoredProcedureInfo();
			InputParameters = new StoredProcedureInfo();
			BoundExpressions = new ItemList<SqlValueExpression>();
		  }
		  else
		  {
			try
			{
			  SqlTable table = GetProcedureTable();
			  string catalog = table.GetCatalog();
			  string schema = table.GetSchema();
			  string procedure = table.GetName();
			  AllParameters = new StoredProcedureInfo(this.q().GetProcedureParameterMetadata(catalog, schema, procedure));
			  InputParameters = new StoredProcedureInfo();
			  if (AllParameters != null)
			  {
				foreach (SpParameterInfo spp in AllParameters.D())
				{
				  if (spp.GetParamType() == 1 || spp.GetParamType() == 4 || spp.GetParamType() == 2)
				  {
					InputParameters.h(spp);
				  }
				}
			  }
			}
			catch (Exception e)
			{
			  // Any metadata failure is rethrown as a ParseException.
			  throw new ParseException("StoredProcedureStatement", ExceptionHelper.L(e), e);
			}
			if (G != null && G.GetStatement() != null && G.GetStatementType() != StatementType.EXEC)
			{
			  // Despite its name, outParamSize holds the count of input parameters.
			  int outParamSize = InputParameters.r();
			  SqlCollection<SqlValueExpression> callSPParameters = G.GetStatement().GetParameterList();
			  this.BoundParameters = new StoredProcedureInfo();
			  BoundExpressions = new ItemList<SqlValueExpression>(outParamSize);
			  bool usesIndexParameters = false;
			  // Binding is positional when there are no arguments or when any argument is
			  // anonymous.
			  if (callSPParameters.Count == 0)
			  {
				usesIndexParameters = true;
			  }
			  else
			  {
				for (int j = 0; j < callSPParameters.Count; j++)
				{
				  if (callSPParameters.Get(j).IsAnonymousParameter())
				  {
					usesIndexParameters = true;
					break;
				  }
				}
			  }
			  if (usesIndexParameters)
			  {
				// Positional binding: argument i pairs with input parameter i only when it is a
				// parameter marker, so literals are skipped and the two lists stay parallel.
				// Arguments beyond the input count are ignored.
				for (int i = 0; i < outParamSize; i++)
				{
				  if (i < callSPParameters.Size())
				  {
					SqlValueExpression value = callSPParameters.Get(i);
					if (value != null && value.IsParameter())
					{
					  SpParameterInfo foundParam = InputParameters.x(i);
					  this.BoundParameters.h(foundParam);
					  BoundExpressions.Add(value);
					}
				  }
				  else
				  {
					// A missing trailing argument is allowed only for a parameter that is not
					// required or has a "default" extra; e.g. 3 inputs with 2 arguments fails if
					// the third is required and has no default.
					SpParameterInfo foundParam = InputParameters.x(i);
					if (foundParam.GetIsRequired() && foundParam.GetExtraInfo("default") == null)
					{
					  throw MessageFormatter.D("ExecuteException", "The number of parameters specified does not match the number of required parameters to execute this procedure.", new object[0]);
					}
				  }
				}
			  }
			  else
			  {
				// Named binding: every parameter argument must match some procedure parameter or
				// it fails, but only those of type 1, 2 or 4 are added to the bound lists.
				for (int i = 0; i < callSPParameters.Count; i++)
				{
				  SqlValueExpression value = callSPParameters.Get(i);
				  if (value != null && value.IsParameter())
				  {
					SpParameterInfo foundParam = FindParameter(value.GetParameterName(), 1);
					if (foundParam == null)
					{
					  throw MessageFormatter.D("ExecuteException", "Unable to bind the parameter: {0}.", new object[] {value.GetParameterName()});
					}
					int ptype = foundParam.GetParamType();
					if (ptype == 1 || ptype == 2 || ptype == 4)
					{
					  this.BoundParameters.h(foundParam);
					  BoundExpressions.Add(value);
					}
				  }
				}
			  }
			}
			else
			{
			  // Used for EXEC statements, or when G or its statement is null: all input parameters
			  // are bound, with no expressions.
			  this.BoundParameters = InputParameters;
			  BoundExpressions = new ItemList<SqlValueExpression>();
			}
		  }
		}
	  }

	  private bool IsQueryPassthrough()
	  {
		// Requires both the AllowQueryPassThroughForSP option and the QueryPassthrough setting.
		return jeu.SQ(DbOptions.AllowQueryPassThroughForSP, false) && jeu.SN("QueryPassthrough", false);
	  }

	  private static string StripScriptExtension(string name)
	  {
		// E.g. "init.rsb" becomes "init"; names without that ending are returned unchanged.
		if (AttributeMatcher.IL(name, ".rsb", true))
		{
		  return StringHelper.Substring(name, 0, name.Length - 4);
		}
		else
		{
		  return name;
		}
	  }

	  /// <summary>
	  /// Keys are lowercased names without one leading '@', and each value keeps the original name;
	  /// null entries are skipped.
	  /// </summary>
	  public static SqlCallSPStatement BuildCallFromSp(Dialect d, SqlTable table, StoredProcedureInfo metadata, QueryParameterCollection parameters)
	  {
		ValueMap<string, SqlValueExpression> paramsByName = new ValueMap<string, SqlValueExpression>();
		foreach (QueryParameter qp in parameters)
		{
		  if (qp != null)
		  {
			string _paramName = qp.GetName();
			string _key = _paramName.ToLower();
			if (_key.StartsWith("@"))
			{
			  _key = StringHelper.Substring(_key, 1);
			}
			paramsByName.MI(_key, new SqlValueExpression(_paramName));
		  }
		}
		return BuildCallStatement(d, table, metadata, paramsByName);
	  }

	  public static SqlCallSPStatement BuildCallFromExec(Dialect d, SqlTable table, StoredProcedureInfo metadata, SqlExecStatement exec)
	  {
		SqlCollection<SqlColumn> columns = exec.GetColumns();
		bool usesIndexParameters = false;
		if (columns.Size() == 0)
		{
		  usesIndexParameters = true;
		}
		else
		{
		  // Binding is positional when there are no columns or the first one has no name; the
		  // named path then requires every column to be named.
		  usesIndexParameters = AttributeMatcher.IsNullOrEmpty(((SqlGeneralColumn)columns.Get(0)).GetColumnName());
		}
		if (usesIndexParameters)
		{
		  return BuildPositionalCallStatement(d, table, metadata, columns);
		}
		ValueMap<string, SqlValueExpression> paramsByName = new ValueMap<string, SqlValueExpression>();
		foreach (SqlColumn col in columns)
		{
		  if (AttributeMatcher.IsNullOrEmpty(col.GetColumnName()))
		  {
			throw MessageFormatter.D("", "Error converting EXEC query to CALL syntax: {0}", new object[] {"Cannot mix named and positional EXEC parameters"});
		  }
		  string _paramName = col.GetColumnName().ToLower();
		  if (_paramName.StartsWith("@"))
		  {
			_paramName = StringHelper.Substring(_paramName, 1);
		  }
		  SqlValueExpression sve = (SqlValueExpression) col.GetValueExpr();
		  paramsByName.MI(_paramName, sve);
		}
		return BuildCallStatement(d, table, metadata, paramsByName);
	  }

	  /// <summary>
	  /// Walks the metadata in order and emits one argument per input parameter, looked up by the
	  /// lowercased metadata.i name, or NULL if absent; e.g. inputs a, b, c with only b given
	  /// produce (NULL, b, NULL).
	  /// </summary>
	  private static SqlCallSPStatement BuildCallStatement(Dialect d, SqlTable table, StoredProcedureInfo metadata, ValueMap<string, SqlValueExpression> parametersByName)
	  {
		SqlCallSPStatement sps = new SqlCallSPStatement(d);
		sps.SetTable(table);
		sps.SetTableName(table.GetName());
		SqlCollection<SqlValueExpression> execParameters = new SqlCollection<SqlValueExpression>();
		for (int i = 0; i < metadata.r(); i++)
		{
		  if (IsInputParameter(metadata.q(i)))
		  {
			string name = metadata.i(i).ToLower();
			if (parametersByName.ContainsKey(name))
			{
			  execParameters.Add(parametersByName.D(name));
			}
			else
			{
			  execParameters.Add(new SqlValueExpression(SqlValue.GetNullValueInstance()));
			}
		  }
		}
		sps.SetParameterList(execParameters);
		return sps;
	  }

	  /// <summary>
	  /// Takes only the first N columns, where N is the number of input parameters, and each of
	  /// those must be unnamed. Later columns are ignored unchecked, and a shortfall is padded with
	  /// NULL; e.g. 3 inputs and 1 column give (col, NULL, NULL).
	  /// </summary>
	  private static SqlCallSPStatement BuildPositionalCallStatement(Dialect d, SqlTable table, StoredProcedureInfo metadata, SqlCollection<SqlColumn> columns)
	  {
		SqlCallSPStatement sps = new SqlCallSPStatement(d);
		sps.SetTable(table);
		sps.SetTableName(table.GetName());
		int paramSize = 0;
		for (int i = 0; i < metadata.r(); i++)
		{
		  if (IsInputParameter(metadata.q(i)))
		  {
			paramSize++;
		  }
		}
		SqlCollection<SqlValueExpression> execParameters = new SqlCollection<SqlValueExpression>();
		foreach (SqlColumn col in columns)
		{
		  if (paramSize != 0)
		  {
			paramSize--;
			if (!AttributeMatcher.IsNullOrEmpty(col.GetColumnName()))
			{
			  throw MessageFormatter.D("", "Error converting EXEC query to CALL syntax: {0}", new object[] {"Cannot mix named and positional EXEC parameters"});
			}
			SqlValueExpression sve = (SqlValueExpression) col.GetValueExpr();
			execParameters.Add(sve);
		  }
		}
		for (; paramSize > 0; paramSize--)
		{
		  execParameters.Add(new SqlValueExpression(SqlValue.GetNullValueInstance()));
		}
		sps.SetParameterList(execParameters);
		return sps;
	  }

	  private static bool IsInputParameter(SpParameterInfo info)
	  {
		return info.GetParamType() == 1 || info.GetParamType() == 4 || info.GetParamType() == 2;
	  }

	  /// <summary>
	  /// Names that GetExecutionMode routes to ExecuteInternalProcedure.
	  /// </summary>
	  private static string[] internalProcedures = new string[] {"sys_installtriallicense", "sys_activatelicense"};
	}

}
