/*
 * Runs a parsed SQL query over a connection, choosing between answering locally without contacting
 * the source, calling a stored procedure through ExecSp, running a top-level function table, or
 * replicating the source tables into a cache and querying that copy. ApplyCacheSettings settles
 * CacheState once, and RunQuery then branches on it and on brv, which NormalizeQuery sets to 2
 * when the criteria evaluate to false or the limit is 0. CachingQuery supplies ExecuteStatement,
 * which reuses the prepared statement in brt when the SQL text is unchanged, and ApplyResultSet
 * hands every processed result to the cache object from s.uh(). SchemaMatcher walks the query so
 * that tables in the user-views schema are never auto-cached.
 */
using System;
using EvdeFen.Sql;

namespace HubSpotConnector
{
	/// <summary>
	/// Shared execution path for caching queries; subclasses provide ExecuteStatement, which is
	/// used whenever no special case in RunQuery applies.
	/// </summary>
	internal abstract class CachingQueryBase : QueryExecutorBase
	{
		/// <summary>
		/// AutoCache Mode: , 0=Not set, 1=None, 2=Use Cache
		/// </summary>
		protected internal int CacheState = 0;
		protected internal abstract IResultSet ExecuteStatement();

		/// <summary>
		/// A nonzero value set here before ApplyCacheSettings runs takes precedence, because that
		/// method only chooses a mode while CacheState is still 0.
		/// </summary>
		public void SetCacheMode(int c)
		{
			CacheState = c;
		}

		protected internal override void ValidateConnection()
		{
			// The connection is checked only when bit value 2 of YB() is set: b must exist and
			// b.n() must succeed, and each failure raises its own error.
			if ((YB() & 2) > 0)
			{
				if (base.b == null)
				{
					throw cg.C(240);
				}
				if (!base.b.n())
				{
					throw cg.C(201);
				}
			}
		}

		protected internal override void PrepareIfNeeded()
		{
			if (!base.b.sh())
			{
				this.ll();
			}
		}

		protected internal override void ApplyCacheSettings()
		{
			// The mode is decided only once; later calls keep the earlier choice. For example, a
			// query selecting from GetDeleted() ends with CacheState 1 even when the autocache
			// option is on.
			if (CacheState == 0)
			{
				// if selecting From GetDeleted() or AutoCache is off, don't cache.
				if (base.q.GetGetDeleted() != null || !s.Vz("autocache", false))
				{
					CacheState = 1;
				}
				else
				{
					CacheState = 2;
				}
			}
			// The ua rewrite is applied only to a SELECT that has a column list.
			if (base.q.GetSelect() != null && base.q.GetSelect().GetColumns() != null)
			{
				new ua().Modify(base.q);
			}
			if (!K.f())
			{
				base.ApplyCacheSettings();
			}
		}

		protected internal override IResultSet RunQuery()
		{
			// True when NormalizeQuery set brv to 2; in that case the source is not queried for
			// rows.
			bool skipExecution = vn.r(brv);
			if (skipExecution)
			{
				// WHERE 1=2 or LIMIT 0
				if (IsFunctionValueQuery(base.q.GetSelect()))
				{
					// A function-valued query whose table is not ExecSp gets no schema-only answer
					// here and falls through to the later branches.
					if ((base.q.GetSelect() != null) && (base.q.GetSelect().GetTable() != null) && StringUtil.EqualsIgnoreCase("ExecSp", base.q.GetSelect().GetTable().GetName()))
					{
						// SELECT * FROM ExecSp() style
						return this.ExecuteStoredProcedure();
					}
				}
				else if (!s.Mu(DbOptions.SupportSchemaOnlyQuery, false))
				{
					// A SELECT with an empty table name may contain only constant columns; any
					// other column raises "The table name is not specified".
					if ((base.q.GetSelect() != null) && base.q.GetSelect().GetTableName().Equals(""))
					{
						SqlCollection<SqlColumn> columns = base.q.GetSelect().GetColumns();

						foreach (SqlColumn column in columns)
						{
							if (!SqlUtilities.IsConstantColumn(column))
							{
								throw fj.t("Core", fj.S("The table name is not specified.", new object[0]), new object[0]);
							}
						}
						// The constants are computed locally against an empty result with no
						// columns, with SourceResolvesFunctions disabled so functions are not
						// handed to the source.
						IResultSet emptyResult = new Qdk(s, null).a(new ColumnInfo[0], new gmW<ValueList>()).t();
						fa evaluationOptions = new fa(s, null, new ColumnInfo[0]);
						evaluationOptions.i(DbOptions.SourceResolvesFunctions, (object)"Disable");
						Qdb evaluatedResult = new Qdb(s, base.q.GetStatement(), emptyResult);
						evaluatedResult.hJ(new QQW(emptyResult.GetMetadata()));
						evaluatedResult.hc(evaluationOptions);
						evaluatedResult.hI(false);
						evaluatedResult.r();
						return evaluatedResult;
					}

					// Otherwise only the schema is built: each statement column is bound in order,
					// and the first error the resolver reports is thrown at once.
					SqlParser schemaParser = base.q;
					QdW columnResolver = new QdW(s.Mu(DbOptions.FlexibleSchema, false));
					columnResolver.a(schemaParser.GetStatement().IsJoinQuery());
					columnResolver.t(s.GetConnectionProperty("PseudoColumns"));
					SqlCollection<SqlColumn> statementColumns = schemaParser.GetStatement().GetColumns();
					Qjy columnBinder = new Qjy((IDataConnection)s, schemaParser.GetStatement());
					for (int columnIndex = 0; columnIndex < statementColumns.Size(); columnIndex++)
					{
						columnBinder.L(statementColumns.Get(columnIndex), columnResolver);
						if (columnResolver.t() != null)
						{
							throw columnResolver.t();
						}
					}
					// With l null, an empty result carrying the resolved columns is returned;
					// otherwise l is passed to Qdk.b along with the query and resolver.
					if (this.l == null)
					{
						return new Qdk(base.b, null).a(columnResolver.a().i(), new gmW<ValueList>()).t();
					}
					return new Qdk(s, null).b(base.q, columnResolver.a(), null, this.l);
				}
			}
			// Top-level function tables are executed through QjX, and the created statement is
			// kept in brt.
			if (!K.f() && IsTopLevelFunctionTable(base.q))
			{
				// SELECT UDFs
				EvdeFen.Sql.IDataAccess k = new QjX(base.b, s.MF());
				brt = k.CreateStatement(new EvdeFen.Sql.SQLQuery(base.q, this.S(), (string)null, (string)null));
				return k.ExecuteQuery(brt, brs, o());
			}
			else if (T)
			{
				SqlParser current = this.GetQueryParser();
				QdR responseReader = new QdR(s, current.GetStatement(), new SchemaList<IResponse>());
				responseReader.hN(brw);
				return new Qdk(s, responseReader).H(new XE(), current.GetStatement(), true).t();
			}
			else
			{
				// Falls back to the schema name "UserViews" when the UserViewsSchemaName property
				// is null or empty.
				string userViewSchemaName = base.b.GetConnectionProperty("UserViewsSchemaName");
				if (StringUtil.IsNullOrEmpty(userViewSchemaName))
				{
					userViewSchemaName = "UserViews";
				}
				SchemaMatcher find = new SchemaMatcher(userViewSchemaName);
				// Marks whether any table in the query belongs to the user-views schema; the
				// auto-cache branch below checks the result.
				find.Modify(base.q);

				// A SELECT with no table, or a no-table name, is answered by oa unless the
				// connection supports such queries; a UNION instead falls through to
				// ExecuteStatement.
				if (!K.f() && !s.Mu(DbOptions.SupportNoTableQuery, false) && base.q.GetSelect() != null
					&& (base.q.GetSelect().GetTable() == null || SqlUtilities.IsNoTable(base.q.GetSelect().GetTable().GetName())))
				{
					if (!(base.q.GetStatement() is SqlSelectUnionStatement))
					{
						return new oa(s, null).f(base.q);
					}
				}
				else
				{
					// No Autocache of metadata queries
					if (!skipExecution && (!find.IsFound()) && CacheState == 2)
					{
						SqlCollection<SqlTable> sourceTables = SqlUtilities.GetSourceTables(base.q.GetStatement());
						try
						{
							// Each source table is replicated first, and any failure is wrapped in
							// a message that names the cache and AutoCache as remedies.
							for (int tableIndex = 0; tableIndex < sourceTables.Size(); tableIndex++)
							{
								CacheTable(sourceTables.Get(tableIndex));
							}
						}
						catch (Exception ex)
						{
							throw fj.n("QueryStatement", "AutoCache execution failed. Please delete the cache data or disable AutoCache and try again. Error:{0}", ex, new object[] { StringUtil.GetMessage(ex) });
						}

						Eb cacheExecutor = new Eb();
						// The rewrite works on a clone, so q keeps the original column names that
						// are needed later to rebuild the metadata.
						SqlParser clone = (SqlParser) base.q.Clone();
						Qvo cacheOptions = Qvo.e(s.uV(), null, null);
						int tableCount = sourceTables.Size();
						LookupTable<string, string> tableAliasesMap = new LookupTable<string, string>();
						LookupTable<string, ColumnInfo> tableAlisesColumnInfoMap = new LookupTable<string, ColumnInfo>();
						QiE tableInfos = new QiE();

						// Replace SqlTable objects.
						for (int tableIndex = 0; tableIndex < tableCount; tableIndex++)
						{
							SqlTable sTable = sourceTables.Get(tableIndex);
							ColumnCollection srsc = ColumnMapper.H((IDataConnection)s, sTable.GetCatalog(), sTable.GetSchema(), sTable.GetName());
							int srsColCount = srsc.v();

							for (int srsColIndex = 0; srsColIndex < srsColCount; srsColIndex++)
							{
								ColumnInfo srsCol = ((IndexedColumns<ColumnInfo>)srsc).Get(srsColIndex);
								string tableAlias = kQ.j(tableAliasesMap, sTable, srsCol.GetColumnName(), cacheOptions.chq, !cacheOptions.A);

								// The key is lower-cased, so a table with full name "Contacts" and
								// column "Email" gives "contacts[email]", and it maps to the alias
								// kQ.j chose; the alias in turn maps back to the source column's
								// metadata.
								string id = StringUtil.ToLower(sTable.GetFullName() + "[" + srsCol.GetColumnName() + "]");
								tableAliasesMap.L(id, tableAlias);
								tableAlisesColumnInfoMap.L(tableAlias, srsCol);

								tableInfos.f(sTable.GetCatalog(), sTable.GetSchema(), sTable.GetName(), srsCol.GetColumnName());
								tableInfos.q(sTable.GetCatalog(), sTable.GetSchema(), sTable.GetName(), srsCol.GetColumnName(), tableAlias);
							}
						}

						tableInfos.Modify(clone);

						// Add column for UpdatedOnColumn
						QXi updatedOnColumnModifier = new QXi();
						// Adds the UpdatedOnColumn to the cloned query, as the comment above
						// notes.
						updatedOnColumnModifier.a(1);
						updatedOnColumnModifier.Modify(clone);

						// execute srs first.
						((QueryExecutorBase)cacheExecutor).i(base.b);
						cacheExecutor.uK(clone);
						cacheExecutor.m(1);
						cacheExecutor.YT();
						cacheExecutor.i(s.us(false));
						IResultSet resultSet = cacheExecutor.uI(brs);

						// Cached result columns are matched to the original columns by position;
						// for a SELECT *, the expanded column list is used so the counts line up.
						ColumnInfo[] tableMetaInfo = resultSet.GetMetadata();
						ColumnInfo[] origMetaInfo = new ColumnInfo[tableMetaInfo.Length];

						SqlParser parser = base.q;
						if (base.q.GetSelect() != null && base.q.GetSelect().IsAsteriskQuery())
						{
							parser = En.f(base.q, this);
						}

						SqlCollection<SqlColumn> origColumns = parser.GetStatement().GetColumns();

						for (var origColumnIndex = 0; origColumnIndex < tableMetaInfo.Length; origColumnIndex++)
						{
							SqlColumn origColumn = origColumns.Get(origColumnIndex);
							ColumnInfo tableColumnInfo = tableMetaInfo[origColumnIndex];
							ColumnInfo cachedTableColumnInfo = tableAlisesColumnInfoMap.i(tableColumnInfo.GetColumnName());
							// A result column whose name is not a known alias, such as an
							// expression, gets no table name; an aliased column keeps its source
							// table and the table alias written in the query.
							if (cachedTableColumnInfo == null)
							{
								string origLabel = (origColumn.HasAlias()? origColumn.GetAlias() : origColumn.GetColumnName());
								origMetaInfo[origColumnIndex] = MetaInfo.CreateFrom(origColumnIndex, null, null, origColumn.GetColumnName(), origLabel, tableColumnInfo);
							}
							else
							{
								string origLabel = (origColumn.HasAlias() ? origColumn.GetAlias() : origColumn.GetColumnName());
								string origTableAlias = (origColumn.GetTable() == null ? cachedTableColumnInfo.GetTableName() : origColumn.GetTable().GetAlias());
								origMetaInfo[origColumnIndex] = MetaInfo.CreateFrom(origColumnIndex, cachedTableColumnInfo.GetTableName(), origTableAlias, origColumn.GetColumnName(), origLabel, cachedTableColumnInfo);
							}
						}
						// Wraps the cached rows so callers see the original column names and
						// labels rather than the cache aliases.
						Qdu reconvertedresultSet = new Qdu(s, resultSet, origMetaInfo);
						return reconvertedresultSet;
					}
				}

				return this.ExecuteStatement();
			}
		}

		public override void ApplyQuery(SqlParser c)
		{
			base.ApplyQuery(c);
		}

		/// <summary>
		/// Replicates one table into the cache by building a REPLICATE statement and running it
		/// through Qdc. A table without primary keys sets ccj.O, and CacheTolerance defaults to
		/// 600. Empty ccj.p and ccj.chm values are filled from s.Mz() before the statement runs
		/// with an empty parameter collection.
		/// </summary>
		private void CacheTable(SqlTable d)
		{
			SqlBuilder builder = SqlBuilder.CreateBuilder();
			SqlReplicateStatement replicateStmt = new SqlReplicateStatement(null);
			replicateStmt.SetTable(d);
			builder.SetStatement(replicateStmt);

			Qdc bdf = new Qdc(false);
			bdf.i(base.b);
			bdf.uK(SqlParser.Parse(builder.Build()));
			bdf.m(1);
			bdf.YT();

			PrimaryKeyInfo[] primaryKeyInfo = base.b.j(d.GetCatalog(), d.GetSchema(), d.GetName());
			if (primaryKeyInfo.Length == 0 && bdf.ccj != null)
			{
				bdf.ccj.O = true;
			}

			bdf.cck = s.Ms("CacheTolerance", 600);

			if (bdf.ccj != null && StringUtil.IsNullOrEmpty(bdf.ccj.p))
			{
				bdf.ccj.p = s.Mz().i();
			}
			if (bdf.ccj != null && StringUtil.IsNullOrEmpty(bdf.ccj.chm))
			{
				bdf.ccj.chm = s.Mz().m();
			}

			bdf.uI(new QueryParameterCollection());
		}

		protected internal SqlParser GetQueryParser()
		{
			return GetParser(null);
		}

		/// <summary>
		/// Calls YF() first, then returns q itself, or a copy from En.f with the asterisk expanded
		/// when the SELECT uses *.
		/// </summary>
		protected internal SqlParser GetParser(string c)
		{
			YF();
			SqlParser current = base.q;
			if ((base.q.GetSelect() != null) && (base.q.GetSelect().IsAsteriskQuery()))
			{
				current = En.f(base.q, this);
			}
			return current;
		}

		/// <summary>
		/// The first argument of ExecSp(...) is stored in l through Qjc.i; ExecSp with no arguments
		/// raises an error. The result is built from the procedure's parameter metadata.
		/// </summary>
		private IResultSet ExecuteStoredProcedure()
		{
			SqlQueryStatement qs = base.q.GetSelect();
			if (qs != null)
			{
				SqlTable table = qs.GetTable();
				if (table != null && table.IsFunctionValueTable())
				{
					if (StringUtil.EqualsIgnoreCase("ExecSp", table.GetName()))
					{
						var udfValues = table.GetTableValueFunction().GetValues();
						if ((udfValues != null) && (udfValues.Size() > 0))
						{
							this.l = Qjc.i(udfValues.Get(0));
						}
						else
						{
							throw fj.t("ExecSP", "There are no parameters specified in the ExecSP TableValueFunction.", new object[0]);
						}
					}
				}
			}

			// SELECT * FROM ExecSp()
			SqlQueryStatement qs2 = base.q.GetSelect();
			SqlCollection<SqlColumn> cols = qs2.GetColumns();
			ColumnCollection newRSM = buildRSMFormSelect(cols);
			var rs = new Qdk(base.b, null).m(newRSM, null, this.l);
			return rs;
		}

		/// <summary>
		/// Builds result metadata from the parameters of procedure l that have parameter type 6. A
		/// wildcard adds all of them in declaration order, numbered from 0 over those parameters
		/// only. A named column is matched case-insensitively and keeps its index in the full
		/// parameter list. For example, with parameters [a (type 1), x (6), y (6)], * gives x at 0
		/// and y at 1, while selecting y gives ordinal 2.
		/// </summary>
		ColumnCollection buildRSMFormSelect(SqlCollection<SqlColumn> cols)
		{
			QSz pschema = base.b.t(this.l.GetCatalog(), this.l.GetSchema(), this.l.GetName());
			ColumnCollection rs = new ColumnCollection();

			foreach (SqlColumn col in cols)
			{
				if (col is SqlWildcardColumn)
				{
					int pos = 0;
					foreach (SpParameterInfo spp in pschema.H())
					{
						if (spp.GetParamType() == 6)
						{
							rs.f((ColumnInfo)new MetaInfo(pos++, spp.GetCatalogName(),
								spp.GetSchemaName(), spp.GetProcedureName(), spp.GetProcedureName(),
								spp.GetParameterName(), spp.GetParameterName(),
								spp.GetDataType(), 0, spp.GetColumnSize(), spp.GetPrecision(), spp.GetScale(),
								false, false, false, true, true, false,false, null, null, null));
						}
					}
					continue;
				}
				string alias = col.HasAlias() ? col.GetAlias() : col.GetColumnName();
				// The column is matched by its alias, or by its name when it has none; that is also
				// used as its label.
				string colName = alias;
				bool found = false;
				for (int i = 0; i < pschema.v(); i++)
				{
					SpParameterInfo spp = pschema.P(i);
					if (spp.GetParamType() == 6 &&
						StringUtil.EqualsIgnoreCase(spp.GetParameterName(), alias))
					{
						rs.f((ColumnInfo)new MetaInfo(i, spp.GetCatalogName(),
							spp.GetSchemaName(), spp.GetProcedureName(), spp.GetProcedureName(),
							alias, colName,
							spp.GetDataType(), 0, spp.GetColumnSize(), spp.GetPrecision(), spp.GetScale(),
							false, false, false, true, true, false,false, null, null, null));
						found = true;
						break;
					}
				}

				// Any selected name without a matching type-6 parameter stops the build with "The
				// column [...] does not exist".
				if (!found)
				{
					throw fj.t("", "The column [{0}] does not exist.", new object[] { alias });
				}
			}

			return rs;
		}
		/// <summary>
		/// Descends through nested-query tables, so SELECT * FROM (SELECT * FROM ExecSp(...))
		/// counts as a function-value query.
		/// </summary>
		static private bool IsFunctionValueQuery(SqlQueryStatement s)
		{
			return s != null && s.GetTable() != null && (s.GetTable().IsNestedQueryTable() ? IsFunctionValueQuery(s.GetTable().GetQuery()) : s.GetTable().IsFunctionValueTable());
		}

		// We only support function value table on top level table for exec sp
		static private bool IsTopLevelFunctionTable(SqlParser n)
		{
			// Unlike IsFunctionValueQuery, this checks only the outermost table and does not look
			// inside nested queries.
			return n.GetSelect() != null && n.GetSelect().GetTable() != null && n.GetSelect().GetTable().IsFunctionValueTable();
		}

		/// <summary>
		/// Once a table in the matching schema (compared case-insensitively) is visited, found
		/// stays true; Visit still defers to the base so the walk continues.
		/// </summary>
		internal sealed class SchemaMatcher : SqlModifier
		{
			private bool found;
			private string schemaName;

			public SchemaMatcher(string c)
			{
				schemaName = c;
				found = false;
			}

			public bool IsFound()
			{
				return found;
			}

			protected override SqlTable Visit(SqlTable c)
			{
				if (StringUtil.EqualsIgnoreCase(c.GetSchema(), schemaName))
				{
					found = true;
				}
				return base.Visit(c);
			}
		}
	}

	/// <summary>
	/// Concrete executor that rewrites statements with table column descriptions, runs them with a
	/// reusable prepared statement, and caches each result.
	/// </summary>
	internal class CachingQuery : CachingQueryBase
	{
		protected internal override void ApplyCacheSettings()
		{
			base.ApplyCacheSettings();

			// Applies only when a stored procedure is not involved and the statement is a SELECT,
			// INSERT, UPDATE, DELETE, UPSERT or GetDeleted query.
			if (!K.f() && (q.GetSelect() != null || q.GetInsert() != null || q.GetUpdate() != null || q.GetDelete() != null || q.GetUpsert() != null || q.GetGetDeleted() != null))
			{
				new co(s).Modify(q);
				IDataAccess c = C();

				LookupTable<string, ColumnCollection> tabCols = new LookupTable<string, ColumnCollection>();
				// Walks the access chain and describes source tables only with the first TableListCache;
				// later ones are never reached.
				while (c != null)
				{
					if (c is TableListCache)
					{
						TableListCache origUda;
						try
						{
							// The map is keyed by bare table name, so catalog and schema are not
							// part of the key.
							origUda = new TableListCache(s, null);

							SqlCollection<SqlTable> sourceTables = SqlUtilities.GetSourceTables(q.GetStatement());
							if (sourceTables != null)
							{
								foreach (SqlTable sTable in sourceTables)
								{
									ColumnInfo[] columInfos = origUda.GetColumns(sTable.GetCatalog(), sTable.GetSchema(), sTable.GetName());
									if (columInfos != null)
									{
										tabCols.L(sTable.GetName(), new ColumnCollection(columInfos));
									}
								}
							}
						}
						catch (System.Exception)
						{
							// in case data source doesn't support DescribeTable
						}
						// A failed describe leaves tabCols with whatever was collected before the
						// error; cv runs with that map even when it is empty.
						break;
					}
					c = c.GetNext();
				}
				new cv(s, tabCols).Modify(q);
			}
		}

		/// <summary>
		/// Caching happens after base processing, so the cache stores the processed result, keyed
		/// with l and q.
		/// </summary>
		protected internal override IResultSet ApplyResultSet(IResultSet resultSet)
		{
			resultSet = base.ApplyResultSet(resultSet);

			Qnj cache = s.uh();
			cache.S(this.l, q, resultSet);

			return resultSet;
		}

		protected internal override IResultSet ExecuteStatement()
		{
			int timeout = o();
			IDataAccess c = C();
			if (brt != null && bru != null && StringUtil.EqualsIgnoreCase(brt.GetQuery().GetQuery().GetOriginal(), q.GetOriginal()))
			{
				// if same sql, dont have to recreate readerCommand object.
				return c.ExecuteQuery(brt, brs, timeout);
			}

			// Mw builds a new statement that is kept in brt, so the next call with the same SQL
			// text can reuse it.
			EvdeFen.Sql.SQLQuery querySql = new EvdeFen.Sql.SQLQuery(q, this.S(), (string)null, (string)null);
			brt = Mw(c, querySql);
			return c.ExecuteQuery(brt, brs, timeout);
		}

		/// <summary>
		/// Returns true when the query was rewritten. The order is: semantic check, ApplyQuery,
		/// optional asterisk expansion, constant-criteria evaluation, and the limit check. For
		/// example, WHERE 1=1 removes the criteria and reports a change, while WHERE 1=2 or LIMIT 0
		/// sets brv to 2 so RunQuery skips execution.
		/// </summary>
		public override bool NormalizeQuery()
		{
			bool executionFlagChanged = false;

			if (q.GetSelect() != null)
			{
				SqlUtilities.CheckQuerySemantic(q.GetSelect());
			}

			var prevStatement = q.GetStatement();
			this.ApplyQuery(q);

			var needModifiedForPseudoColumn = l != null && !StringUtil.IsNullOrEmpty(l.GetName()) && !l.IsFunctionValueTable() && s.Mu(DbOptions.ExpandAsteriskColumn, false) && !K.f();
			if (needModifiedForPseudoColumn)
			{
				var newparser = En.f(q, this);

				if (!newparser.Equals(q))
				{
					executionFlagChanged = true;
					j(newparser);
				}
			}

			if (CanEvaluateCriteria())
			{
				// EvalCriteria
				var valueEval = q.GetSelect().GetCriteria().Evaluate();
				if (valueEval.GetValueType() == SqlValueType.BOOLEAN)
				{
					if (!valueEval.GetValueAsBool(true))
					{
						// false, no need to execute server.
						brv = 2;
					}
					else
					{
						q.GetSelect().SetCriteria(null);
						j(q);
						executionFlagChanged = true;
					}
				}
			}
			if (q.GetSelect() != null && q.GetSelect().GetLimit() == 0)
			{
				brv = 2;
			}

			// This is a reference comparison, so any replacement of the statement by the earlier
			// steps triggers a.() and counts as a change.
			if (prevStatement != q.GetStatement())
			{
				executionFlagChanged = true;
				this.a();
			}

			executionFlagChanged |= base.NormalizeQuery();
			return executionFlagChanged;
		}

		/// <summary>
		/// Returns false only when no stored procedure is involved, the connection does not support
		/// no-table queries, and a SELECT has no table or a no-table name; for example, SELECT 1
		/// with no FROM returns false.
		/// </summary>
		public override bool HasSourceTable()
		{
			bool support1No1TableQuery = s.Mu(DbOptions.SupportNoTableQuery, false);
			if ((K.f() || support1No1TableQuery || q.GetSelect() == null) ||
				(q.GetSelect().GetTable() != null && !SqlUtilities.IsNoTable(q.GetSelect().GetTable().GetName())))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// AllowEvaluateCriteria defaults to true, so evaluation is on unless the option disables
		/// it.
		/// </summary>
		bool CanEvaluateCriteria()
		{
			// Check evaluation option, has criteria, source is not stored proc
			if (!s.Mu(DbOptions.AllowEvaluateCriteria, true))
			{
				return false;
			}

			SqlQueryStatement style = q.GetSelect();
			if (style == null || style.GetCriteria() == null)
			{
				return false;
			}
			// Not evaluatable if table is SP
			if ((style.GetTable() != null && style.GetTable().Resolve() != null && style.GetTable().Resolve().IsFunctionValueTable()))
			{
				return false;
			}
			// constant value should be evaluatable
			if (style.GetCriteria().IsEvaluatable())
			{
				return true;
			}
			return false;
		}
	}
}
