/*
 * Adds row-level access policies to SELECT statements before they run. ExecuteQuery hands each
 * query to ApplyRowPolicies, which collects every query statement in the parse tree. For each
 * statement, it records the equality and IN conditions already present, loads the policies for the
 * main table and the joined tables, then trims and classifies them. Each remaining policy is added
 * as an extra WHERE predicate taken from a throwaway SELECT, and joined tables that carry policies
 * are replaced by filtered nested queries under the same alias. The ias map of recorded criteria
 * is shared state that is rebuilt for each statement.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Linq;
using EvdeFen.Sql;

namespace SharePointConnector {
	using System;

	internal partial class RowFilterDataAccess : ProxyIDataAccess {

        public override IResultSet ExecuteQuery(IDataStatement dataStatement, QueryParameterCollection queryParameterCollection, int timeout)
        {
            SQLQuery query = dataStatement.GetQuery();
            // When DataTypeConverter.y accepts the statement, it runs unchanged. Otherwise the
            // statements reached through GetQuery are rewritten in place before the same base
            // call.
            if (DataTypeConverter.y(this.A, dataStatement))
			{
                return base.ExecuteQuery(dataStatement, queryParameterCollection, timeout);
            }
			this.ApplyRowPolicies(query);
			return base.ExecuteQuery(dataStatement, queryParameterCollection, timeout);
		}

		public virtual void ApplyRowPolicies(SQLQuery sqlQuery)
		{
			// Only SELECT statements are filtered. Statements are handled in the order the
			// collector found them, and ias is reset for each one, so criteria from one query
			// never limit the policies of another. Union statements and statements without a table
			// are skipped, and a nested-query table gets no direct policies here.
			if (sqlQuery.GetQuery().GetStatementType() == StatementType.SELECT)
			{
				RowFilterDataAccess.QueryStatementCollector collector = new RowFilterDataAccess.QueryStatementCollector(sqlQuery.GetQuery());
				SqlTable o1;

                using (var qenum = collector.CollectQueries().v())
                {
                    while (qenum.MoveNext())
                    {
                        SqlQueryStatement query = qenum.Current;
                        this.ias = new ValueMap<string, CriteriaInfo>();
                        if (query is SqlSelectUnionStatement)
                        {
                            continue;
                        }
                        o1 = query.GetTable();
                        if (o1 == null)
                        {
                            continue;
                        }
                        if (!o1.IsNestedQueryTable())
                        {
                            this.ApplyPoliciesToTable(query, o1.GetCatalog(), o1.GetSchema(), o1.GetName(), o1.GetAlias());
                        }
                        if (query.IsJoinQuery())
                        {
                            this.ApplyJoinPolicies(query);
                        }
                    }
                }
                // Both maps are cleared after the pass, so no per-query state carries over into
                // the next ExecuteQuery call.
                this.ias = new ValueMap<string, CriteriaInfo>();
				this.iat = new ValueMap<string, int>();
			}
		}

		private void RemoveColumnCriteria(string[] columns, SqlStatement statement)
		{
			// The WHERE clause is cleared and only the part that survives stripping is put back.
			// If every criterion named one of the columns, the statement is left with no criteria.
			SqlConditionNode sqlConditionNode = (SqlConditionNode)this.StripColumnCriteria(columns, statement.GetCriteria());
			statement.SetCriteria(null);
			if (sqlConditionNode != null)
			{
				statement.SetCriteria(sqlConditionNode);
			}
		}

		private SqlExpression StripColumnCriteria(string[] columns, SqlExpression expression)
		{
			// Rebuilds the condition tree without any comparison that names one of the columns on
			// either side. A logical node keeps its operator when both children survive and
			// otherwise collapses to the surviving child. Example: (a = 1 AND b = 2) with columns
			// [a] becomes b = 2; with [a, b] it becomes null. Expressions of any other type are
			// returned unchanged.
			if (expression is SqlCondition)
			{
				SqlCondition expr = (SqlCondition)expression;
				SqlConditionNode left = (SqlConditionNode)this.StripColumnCriteria(columns, expr.GetLeft());
				SqlConditionNode right = (SqlConditionNode)this.StripColumnCriteria(columns, expr.GetRight());
				if (left != null && right != null)
				{
					return new SqlCondition(left, expr.GetLogicOp(), right);
				}
				if (left != null)
				{
					return left;
				}
				return right;
			}
			else if (expression is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)expression;
				if (!(criteria.GetLeft() is SqlGeneralColumn && AttributeMatcher.Iw(columns, ((SqlGeneralColumn)criteria.GetLeft()).GetColumnName(), true))
					&& !(criteria.GetRight() is SqlGeneralColumn && AttributeMatcher.Iw(columns, ((SqlGeneralColumn)criteria.GetRight()).GetColumnName(), true)))
				{
					return criteria;
				}
				return null;
			}
			return expression;
		}

		public void AppendWhereClause(SqlQueryStatement statement, RowFilterDataAccess.RowPolicy policy)
		{
			// Turns the statement's current conditions on the policy's iay columns into a WHERE
			// clause stored in policy.y, which BuildPolicyCriteria later appends to the policy's
			// subquery. It runs after DeterminePolicyKind, so the kind is chosen from the policy's
			// original y. When iay is empty or no text results, y is left as it was.
			if (policy.iay.Length != 0)
			{
				string text = this.BuildCriteriaText(statement.GetCriteria(), policy.iay, policy.GetColumnAliases());
				if (!AttributeMatcher.DT(text))
				{
					policy.y = "WHERE " + text;
				}
			}
		}

		public virtual void ApplyPoliciesToTable(SqlQueryStatement statement, string catalog, string schema, string table, string alias)
		{
			// Each resolved policy gets its own injector pass over the statement, so several
			// policies add several ANDed predicates.
			using (ItemEnumerator<RowFilterDataAccess.RowPolicy> enumerator = this.ResolvePolicies(statement, catalog, schema, table, alias).v())
			{
				while (enumerator.MoveNext())
				{
					RowFilterDataAccess.RowPolicy current = enumerator.Current;
					new RowFilterDataAccess.PolicyCriteriaInjector(this.A, catalog, schema, table, alias, current).InjectInto(statement);
				}
			}
		}

		private ItemList<RowFilterDataAccess.RowPolicy> ResolvePolicies(SqlQueryStatement statement, string catalog, string schema, string table, string alias)
		{
			// The statement's fixed-value criteria are recorded first, because LimitPolicies and
			// the multi-column check below read them from ias.
			if (statement.GetCriteria() != null)
			{
				this.CollectPolicyCriteria(statement.GetCriteria(), alias);
			}
			ItemList<RowFilterDataAccess.RowPolicy> list = this.LoadPolicies(catalog, schema, table, alias);
			ItemList<RowFilterDataAccess.RowPolicy> list2 = new ItemList<RowFilterDataAccess.RowPolicy>();
			if (list != null && list.uI() > 0)
			{
				list = this.LimitPolicies(table, alias, list);
				int num = 0;
				using (ItemEnumerator<RowFilterDataAccess.RowPolicy> enumerator = list.v())
				{
					while (enumerator.MoveNext())
					{
						RowFilterDataAccess.RowPolicy current = enumerator.Current;
						// Of the ValueList and SubQuery policies, only the first is applied and
						// later ones are dropped. A MultiColumnSubQuery is skipped when all of its
						// iav columns already have a recorded criterion; otherwise its criteria on
						// those columns are removed from the statement. CustomFilter and
						// ConnectionProperty policies are always applied, and None never is. The
						// returned list is empty, not null, when nothing applies.
						RowFilterDataAccess.YX kind = RowFilterDataAccess.DeterminePolicyKind(current, this.A);
						current.s = kind;
						if (kind == RowFilterDataAccess.YX.ValueList || kind == RowFilterDataAccess.YX.SubQuery)
						{
							if (num == 0)
							{
								this.AppendWhereClause(statement, current);
								list2.Add(current);
							}
							num++;
						}
						else if (kind == RowFilterDataAccess.YX.MultiColumnSubQuery)
						{
							int num2 = 0;
							string[] x = current.iav;
							for (int i = 0; i < x.Length; i++)
							{
								if (this.ias.ContainsKey(x[i].ToLower()))
								{
									num2++;
								}
							}
							if (num2 < current.iav.Length)
							{
								this.AppendWhereClause(statement, current);
								this.RemoveColumnCriteria(current.iav, statement);
								list2.Add(current);
							}
						}
						else if (kind != RowFilterDataAccess.YX.None)
						{
							this.AppendWhereClause(statement, current);
							list2.Add(current);
						}
					}
				}
			}
			return list2;
		}

		public virtual void ApplyJoinPolicies(SqlQueryStatement statement)
		{
			// Resolves policies, keyed by alias, for each joined table that is not a nested query;
			// PolicyJoinRewriter then replaces those tables. Along the way, ResolvePolicies may
			// also strip criteria from the statement itself through RemoveColumnCriteria.
			ValueMap<string, ItemList<RowFilterDataAccess.RowPolicy>> listByAlias = new ValueMap<string, ItemList<RowFilterDataAccess.RowPolicy>>();
			SqlTable table;
			string alias;
			ItemList<RowFilterDataAccess.RowPolicy> hint;
			foreach (SqlJoin joins in statement.GetJoins())
			{
				table = joins.GetTable();
				if (!table.IsNestedQueryTable())
				{
					alias = table.GetAlias();
					hint = this.ResolvePolicies(statement, table.GetCatalog(), table.GetSchema(), table.GetName(), alias);
					if (hint != null && hint.uI() > 0)
					{
						listByAlias.MI(alias, hint);
					}
				}
			}
			new RowFilterDataAccess.PolicyJoinRewriter(this.A, listByAlias).RewriteStatement(statement);
		}

		private string BuildCriteriaText(SqlExpression expression, string[] columns, ValueMap<string, string> aliasMatch)
		{
			// Renders only the comparisons between one of the columns and a literal or literal
			// list. Both sides of an AND are joined as (left And right), and when one side renders
			// nothing the other is kept alone. Anything that is neither an AND condition nor a
			// SqlCriteria adds no text. Example: Region = 'West' AND Qty > 5, with columns
			// [Region] and an alias map from region to Area, renders as Area, the operator text,
			// then 'West'.
			StringBuilder builder = new StringBuilder();
			if (expression is SqlCondition && (expression as SqlCondition).GetLogicOp() == SqlLogicalOperator.And)
			{
				SqlCondition sqlCondition = expression as SqlCondition;
				string left = this.BuildCriteriaText(sqlCondition.GetLeft(), columns, aliasMatch);
				string right = this.BuildCriteriaText(sqlCondition.GetRight(), columns, aliasMatch);
				if (!AttributeMatcher.DT(left) && !AttributeMatcher.DT(right))
				{
					builder.Append("(").Append(left).Append(" ")
						.Append(sqlCondition.GetLogicOp())
						.Append(" ")
						.Append(right)
						.Append(")");
				}
				else if (!AttributeMatcher.DT(left))
				{
					builder.Append(left);
				}
				else
				{
					builder.Append(right);
				}
			}
			else if (expression is SqlCriteria)
			{
				SqlCriteria criteria = expression as SqlCriteria;
                foreach (string column in columns)
				{
					if (criteria.GetLeft() is SqlGeneralColumn && AttributeMatcher.gh(((SqlGeneralColumn)criteria.GetLeft()).GetColumnName(), column))
					{
						if (criteria.GetRight() is SqlValueExpression)
						{
							builder.Append(this.ResolveAlias(((SqlGeneralColumn)criteria.GetLeft()).GetColumnName(), aliasMatch)).Append(" ").Append(criteria.GetOperatorAsString())
								.Append(" ")
										.Append(this.FormatCriteriaValues(criteria));
						}
						else if (criteria.GetRight() is SqlExpressionList)
						{
							builder.Append(this.ResolveAlias(((SqlGeneralColumn)criteria.GetLeft()).GetColumnName(), aliasMatch)).Append(" ").Append(criteria.GetOperatorAsString())
								.Append(" (").Append(this.FormatCriteriaValues(criteria))
								.Append(")");
						}
					}
					else if (criteria.GetRight() is SqlGeneralColumn && AttributeMatcher.gh(((SqlGeneralColumn)criteria.GetRight()).GetColumnName(), column))
					{
						if (criteria.GetLeft() is SqlValueExpression)
						{
							builder.Append(this.FormatCriteriaValues(criteria)).Append(" ").Append(criteria.GetOperatorAsString())
								.Append(" ")
								.Append(this.ResolveAlias(((SqlGeneralColumn)criteria.GetRight()).GetColumnName(), aliasMatch));
						}
						else if (criteria.GetLeft() is SqlExpressionList)
						{
							builder.Append("(").Append(this.FormatCriteriaValues(criteria)).Append(") ")
								.Append(criteria.GetOperatorAsString())
										.Append(" ")
								.Append(this.ResolveAlias(((SqlGeneralColumn)criteria.GetRight()).GetColumnName(), aliasMatch));
						}
					}
				}
			}
			return builder.ToString();
		}

		private string FormatCriteriaValues(SqlCriteria criteria)
		{
			// Quotes a literal on the right, else a literal on the left, else each entry of a
			// right-hand list joined with commas: the list x, O'Brien becomes 'x','O''Brien'. Any
			// other shape yields an empty string.
			StringBuilder builder = new StringBuilder();
			if (criteria.GetRight() is SqlValueExpression)
			{
				builder.Append("'").Append(RowFilterDataAccess.EscapeLiteral(((SqlValueExpression)criteria.GetRight()).GetParameterValue())).Append("'");
			}
			else if (criteria.GetLeft() is SqlValueExpression)
			{
				builder.Append("'").Append(RowFilterDataAccess.EscapeLiteral(((SqlValueExpression)criteria.GetLeft()).GetParameterValue())).Append("'");
			}
			else if (criteria.GetRight() is SqlExpressionList)
			{
				foreach (SqlExpression left in ((SqlExpressionList)criteria.GetRight()).GetExprList())
				{
					if (builder.Length > 0)
					{
						builder.Append(",");
					}
					builder.Append("'").Append(RowFilterDataAccess.EscapeLiteral(left.Evaluate().GetValueAsString(""))).Append("'");
				}
			}
			return builder.ToString();
		}

		private static string EscapeLiteral(object value)
		{
			// Doubling single quotes keeps the value inside one SQL string literal, and
			// Convert.ToString turns a null object into an empty string.
			return Convert.ToString(value).Replace("'", "''");
		}

		public static string BuildTableSql(string dB, string schema, string table, string alias)
		{
			return RowFilterDataAccess.BuildTableClause(new SqlTable(dB, schema, table, alias));
		}

		public static string BuildColumnSql(SqlTable proxyTable, string columnName)
		{
			return RowFilterDataAccess.BuildColumnsSql(proxyTable, new string[]
			{
				columnName
			});
		}

		public static string BuildColumnsSql(SqlTable proxyTable, string[] columns)
		{
			// Any SqlBuilder failure is rethrown as ParseException with the message from fy and
			// the original as the inner exception; BuildTableClause does the same.
			string result;
			try
			{
				SqlCollection<SqlColumn> collection = new SqlCollection<SqlColumn>();
				foreach (string column in columns)
				{
					collection.Add(new SqlGeneralColumn(proxyTable, column));
				}
				result = SqlBuilder.CreateBuilder().BuildColumns(collection);
			}
			catch (Exception ex)
			{
				throw new ParseException("", AttributeMatcher.fy(ex), ex);
			}
			return result;
		}

		public static string BuildTableClause(SqlTable proxyTable)
		{
			string result;
			try
			{
				result = SqlBuilder.CreateBuilder().BuildTable(proxyTable);
			}
			catch (Exception ex)
			{
				throw new ParseException("", AttributeMatcher.fy(ex), ex);
			}
			return result;
		}

		private string ResolveAlias(string columnName, ValueMap<string, string> aliasMatch)
		{
			// Looks up the lower-cased name, and returns the name unchanged when the map is null
			// or empty, or has no entry for it.
			if (aliasMatch == null || aliasMatch.h() == 0)
			{
				return columnName;
			}
			if (!aliasMatch.ContainsKey(columnName.ToLower()))
			{
				return columnName;
			}
			return aliasMatch.D(columnName.ToLower());
		}

		public virtual bool CollectPolicyCriteria(SqlExpression expression, string table)
		{
			// Records each EQUAL or IN comparison between a column and a value that evaluates
			// non-null into ias. When iau is set, only AND branches are followed, so comparisons
			// under OR are not recorded. The key qualifies the column with its table's alias,
			// falling back to the table's name and then to the table argument, or uses just the
			// lower-cased column when the column has no table. Every path returns false.
			if (expression is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)expression;
				if (!this.iau || condition.GetLogicOp() == SqlLogicalOperator.And)
				{
					this.CollectPolicyCriteria(condition.GetLeft(), table);
					this.CollectPolicyCriteria(condition.GetRight(), table);
				}
			}
			else
			{
				if (expression is SqlConditionNot)
				{
					// A negated comparison does not fix a column's value, so nothing is recorded.
					return false;
				}
				if (expression is SqlCriteria)
				{
					SqlCriteria criteria = (SqlCriteria)expression;
					ComparisonType comparisonType = criteria.GetOperator();
					if (this.IsSupportedComparison(comparisonType))
					{
						SqlGeneralColumn column = null;
						SqlExpression value = null;
						if (criteria.GetLeft() is SqlGeneralColumn)
						{
							column = (SqlGeneralColumn)criteria.GetLeft();
							value = criteria.GetRight();
						}
						else if (criteria.GetRight() is SqlGeneralColumn)
						{
							column = (SqlGeneralColumn)criteria.GetRight();
							value = criteria.GetLeft();
						}
						if (column != null && value != null && value.Evaluate() != null)
						{
							SqlTable sqlTable = column.GetTable();
							CriteriaInfo info = new CriteriaInfo();
							info.D(column.GetColumnName());
							info.f(value.Evaluate().GetValueAsString(null));
							info.o(sqlTable);
							info.y(comparisonType);
							if (sqlTable != null)
							{
								table = AttributeMatcher.gB(AttributeMatcher.gB(sqlTable.GetAlias(), sqlTable.GetName()), table);
								this.ias.MI(this.QualifyName(table, info.ColumnName()), info);
							}
							else
							{
								this.ias.MI(info.ColumnName().ToLower(), info);
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if the comparison operator is one required for derivation.
		/// </summary>
		/// <param name="comparisonType"></param>
		/// <returns></returns>
		public virtual bool IsSupportedComparison(ComparisonType comparisonType)
		{
			return comparisonType == ComparisonType.EQUAL || comparisonType == ComparisonType.IN;
		}

		protected internal virtual string QualifyName(string table, string column)
		{
			// Gives table.column, or only the column when table is empty; a null column becomes
			// empty. The result passes through DA, matching how CollectPolicyCriteria builds its
			// keys.
			column = AttributeMatcher.gB(column, "");
			return AttributeMatcher.DA(AttributeMatcher.DT(table) ? column : (table + "." + column));
		}

		protected internal bool IsColumnRestricted(string table, string column)
		{
			// Tries the qualified key first and then the bare column. A hit counts as restricted
			// when the entry's y() is null or its alias matches table through gh; no entry means
			// unrestricted.
			column = AttributeMatcher.gB(column, "").ToLower();
			CriteriaInfo info = this.ias.D(this.QualifyName(table, column));
			if (info == null)
			{
				info = this.ias.D(column);
			}
			if (info == null)
			{
				return false;
			}
			return info.y() == null || AttributeMatcher.gh(info.y().GetAlias(), table);
		}

		/// <summary>
		/// Generate hint information.
		/// </summary>
		/// <param name="catalog">Catalog name</param>
		/// <param name="schema">Schema</param>
		/// <param name="table">table name</param>
		/// <param name="alias">alias name</param>
		/// <returns>Hint information</returns>
		public virtual ItemList<RowFilterDataAccess.RowPolicy> LoadPolicies(string catalog, string schema, string table, string alias)
		{
			// catalog and schema are not passed on, and LoadPoliciesForSource in turn passes only
			// the table.
			return this.LoadPoliciesForSource(table, alias);
		}

		/// <summary>
		/// Generate hint information.
		/// </summary>
		/// <param name="table">table name</param>
		/// <param name="alias">alias name</param>
		/// <returns>Hint information</returns>
		public virtual ItemList<RowFilterDataAccess.RowPolicy> LoadPoliciesForSource(string table, string alias)
		{
			return this.LoadBasePolicies(table);
		}

		/// <summary>
		/// Generate hint information.
		/// </summary>
		/// <param name="table">table name</param>
		/// <returns>Hint information</returns>
		public virtual ItemList<RowFilterDataAccess.RowPolicy> LoadBasePolicies(string table)
		{
			// Returning null means no policies, and ResolvePolicies then returns an empty list.
			return null;
		}

		private static RowFilterDataAccess.YX DeterminePolicyKind(RowFilterDataAccess.RowPolicy policy, ConnectionContext2 connection)
		{
			// Takes the first test that matches, in this fixed order. iav columns make a
			// MultiColumnSubQuery; a filter y without a subquery table g makes CustomFilter; a
			// property D with a non-empty connection value makes ConnectionProperty; iax values
			// make ValueList; a subquery column N makes SubQuery. Example: a policy with y and iax
			// set and g empty is a CustomFilter, and its values are ignored.
			if (policy.iav != null && policy.iav.Length != 0)
			{
				return RowFilterDataAccess.YX.MultiColumnSubQuery;
			}
			if (!AttributeMatcher.DT(policy.y) && AttributeMatcher.DT(policy.g))
			{
				return RowFilterDataAccess.YX.CustomFilter;
			}
			if (policy.D != null && !AttributeMatcher.DT(connection.GetConnectionProperty(policy.D)))
			{
				return RowFilterDataAccess.YX.ConnectionProperty;
			}
			if (policy.iax != null && policy.iax.Length != 0)
			{
				return RowFilterDataAccess.YX.ValueList;
			}
			if (!AttributeMatcher.DT(policy.N))
			{
				return RowFilterDataAccess.YX.SubQuery;
			}
			return RowFilterDataAccess.YX.None;
		}

		private ItemList<RowFilterDataAccess.RowPolicy> LimitPolicies(string table, string alias, ItemList<RowFilterDataAccess.RowPolicy> policies)
		{
			ItemList<RowFilterDataAccess.RowPolicy> list = new ItemList<RowFilterDataAccess.RowPolicy>();
			int num = 0;
			// The cap comes from iat for the lower-cased table name, or is 1. Policies whose
			// column A the query already restricts count toward the cap but are not returned;
			// unrestricted ones are added in order until the count reaches the cap. Example: with
			// a cap of 1 and three unrestricted policies, only the first is kept; if one of them
			// is restricted, none is kept.
			int num2 = this.iat.ContainsKey(table.ToLower()) ? this.iat.D(table.ToLower()) : 1;
			using (ItemEnumerator<RowFilterDataAccess.RowPolicy> enumerator = policies.v())
			{
				while (enumerator.MoveNext())
				{
					RowFilterDataAccess.RowPolicy current = enumerator.Current;
					if (this.IsColumnRestricted(alias, current.A))
					{
						num++;
					}
				}
			}
			using (ItemEnumerator<RowFilterDataAccess.RowPolicy> enumerator = policies.v())
			{
				while (enumerator.MoveNext())
				{
					RowFilterDataAccess.RowPolicy policy = enumerator.Current;
					if (!this.IsColumnRestricted(alias, policy.A) && num < num2)
					{
						list.Add(policy);
						num++;
					}
				}
			}
			return list;
		}

		public static void ApplyColumnInfo(ConnectionContext2 connection, SqlParser parser)
		{
			// Finds the first LoggingDataAccess in the connection's chain and uses a new instance
			// to read column metadata for each source table, cached by table name. An exception
			// ends the reading, so later tables stay out of the cache. LLF then rewrites the
			// parser with whatever was cached, even when the cache is empty.
			IDataAccess iDataAccess = connection.dl();

            ValueMap<string, ColumnInfoList> tableMetaDataCache = new ValueMap<string, ColumnInfoList>();
			while (iDataAccess != null)
			{
				if (iDataAccess is LoggingDataAccess)
				{
					try
					{
						LoggingDataAccess dataAccess = new LoggingDataAccess(connection, null);

						foreach (SqlTable sourceTable in SqlUtilities.GetSourceTables(parser.GetStatement()))
						{
							ColumnInfo[] columns = dataAccess.GetColumns(sourceTable.GetCatalog(), sourceTable.GetSchema(), sourceTable.GetName(), null);
							if (columns != null)
							{
								tableMetaDataCache.MI(sourceTable.GetName(), new ColumnInfoList(columns));
							}
						}
					}
					catch (Exception)
					{
                    }
					break;
				}
				iDataAccess = iDataAccess.GetNext();
			}
			new LLF(connection, tableMetaDataCache).Modify(parser);
		}

		public sealed partial class RowPolicy
        {
			public ValueMap<string, string> GetColumnAliases()
			{
				return this.l;
			}
		}

		private sealed partial class PolicyJoinRewriter : SqlModifier
		{
			public PolicyJoinRewriter(ConnectionContext2 connection, ValueMap<string, ItemList<RowFilterDataAccess.RowPolicy>> policiesByAlias)
			{
				this.A = connection;
				this.iaz = policiesByAlias;
			}

			public void RewriteStatement(SqlStatement statement)
			{
				// Any failure while visiting the statement is reported as a ParseException.
				try
				{
					base.Modify(statement);
				}
				catch (Exception ex)
				{
					throw new ParseException("", AttributeMatcher.fy(ex));
				}
			}

			protected override SqlTable Visit(SqlTable table)
			{
				// Nested queries, nested joins, joined tables and table-valued functions are
				// visited first, so tables inside them are rewritten too. A table whose alias has
				// policies becomes SELECT * FROM that table, with asterisk expansion when
				// ExpandAsteriskColumn is on, column metadata applied and each policy injected.
				// The replacement keeps the alias, join, nested join, table-valued function, cross
				// apply and pivot, so the outer query's references still resolve.
				if (table == null)
				{
					return table;
				}
				if (table.IsNestedQueryTable() || table.IsNestedJoinTable() || table.HasJoin() || table.GetTableValueFunction() != null)
				{
					table = base.Visit(table);
				}
				if (this.iaz.ContainsKey(table.GetAlias()))
				{
					ItemList<RowFilterDataAccess.RowPolicy> list = this.iaz.D(table.GetAlias());
					SqlParser parser = SqlParser.Parse("SELECT * FROM " + RowFilterDataAccess.BuildTableSql(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias()));
					if (this.A.SQ(DbOptions.ExpandAsteriskColumn, false))
					{
						parser = LtR.D(parser, new Ltj().tz(this.A, parser));
					}
					RowFilterDataAccess.ApplyColumnInfo(this.A, parser);
					SqlQueryStatement query = parser.GetSelect();
					using (ItemEnumerator<RowFilterDataAccess.RowPolicy> enumerator = list.v())
					{
						while (enumerator.MoveNext())
						{
							RowFilterDataAccess.RowPolicy hint = enumerator.Current;
							new RowFilterDataAccess.PolicyCriteriaInjector(this.A, table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), hint).InjectInto(query);
						}
					}
					return new SqlTable(table.GetCatalog(), table.GetSchema(), "NESTED_QUERY", table.GetAlias(), table.GetJoin(), table.GetNestedJoin(), query, table.GetTableValueFunction(), table.GetCrossApply(), table.GetPivot());
				}
				return table;
			}
		}

		private sealed partial class PolicyCriteriaInjector : SqlModifier
		{
			public PolicyCriteriaInjector(ConnectionContext2 connection, string catalog, string schema, string table, string alias, RowFilterDataAccess.RowPolicy policy)
			{
				// iba collects the tables seen in the current statement, and ibb holds subqueries
				// this injector created, which must not receive the policy again.
				this.iba = new ItemList<SqlTable>();
                this.ibb = new ItemList<SqlStatement>();
				this.p = connection;
				this.l = table;
				this.B = schema;
				this.T = catalog;
				this.ibc = alias;
				this.k = policy;
			}

			public void InjectInto(SqlStatement statement)
			{
				try
				{
					this.Modify(statement);
				}
				catch (Exception ex)
				{
					throw new ParseException("", AttributeMatcher.fy(ex));
				}
			}

			protected override bool Modify(SqlStatement statement)
			{
				// When the last visited table was a nested query, the next statement is skipped
				// once and g is cleared; statements in ibb are always skipped. Otherwise the
				// injected flag A and the table list are reset, so each statement gets at most one
				// predicate for this policy.
				if (this.g)
				{
					this.g = false;
					return false;
				}
				this.A = false;
				this.iba = new ItemList<SqlTable>();
				if (this.ibb.Contains(statement))
				{
					return false;
				}
				return base.Modify(statement);
			}

			protected override SqlTable Visit(SqlTable table)
			{
				// Non-nested tables are recorded for ContainsTargetTable, and a nested one sets g
				// instead.
				this.g = table.IsNestedQueryTable();
				if (!this.g)
				{
					this.iba.Add(table);
				}
				return base.Visit(table);
			}

			protected override SqlConditionNode Visit(SqlConditionNode condition)
			{
				// Injects only in the WHERE clause, once per statement, and only after the target
				// table with its alias has been visited in that statement. The policy predicate is
				// ANDed onto an existing condition, or becomes the whole condition when there is
				// none. An IN subquery produced by the policy is stored in ibb, so descending into
				// it does not inject again.
				if (this._clause == CLAUSE_TYPE.CRITERIA && !this.A && this.ContainsTargetTable())
				{
					this.A = true;
					SqlConditionNode criteria;
					criteria = this.BuildPolicyCriteria();
					if (criteria is SqlConditionInSelect)
					{
						this.ibb.Add(((SqlConditionInSelect)criteria).GetRightQuery());
					}
					condition = ((condition != null) ? new SqlCondition(condition, SqlLogicalOperator.And, criteria) : criteria);
				}
				return base.Visit(condition);
			}

			/// <summary>
			/// Check for query inclusion
			/// </summary>
			/// <returns>Check for query inclusion</returns>
			private bool ContainsTargetTable()
			{
				bool result = false;
				using (ItemEnumerator<SqlTable> enumerator = this.iba.v())
				{
					while (enumerator.MoveNext())
					{
						SqlTable current = enumerator.Current;
						// Name and alias must both match through gh, so the same table under
						// another alias is not filtered.
						result |= (AttributeMatcher.gh(current.GetName(), this.l) && AttributeMatcher.gh(current.GetAlias(), this.ibc));
					}
				}
				return result;
			}

			private SqlConditionNode BuildPolicyCriteria()
			{
				SqlParser parser;
				// Builds a throwaway SELECT * FROM the target table with the policy's filter and
				// returns only its WHERE criteria. ConnectionProperty compares column A with the
				// connection property named by D as a string. ValueList builds A IN the iax
				// strings. SubQuery builds A IN (SELECT N FROM g plus y), and MultiColumnSubQuery
				// does the same with the column lists iav and iaw; g is placed in the target's
				// catalog and schema. Unknown kinds return null.
				SqlTable table = new SqlTable(this.T, this.B, this.l, this.ibc);
				string s = RowFilterDataAccess.BuildTableClause(table);
				if (this.k.s == RowFilterDataAccess.YX.CustomFilter)
				{
					// y holds either the policy's own filter or the WHERE text that
					// AppendWhereClause built from the outer query's conditions; null becomes
					// empty.
					parser = SqlParser.Parse("SELECT * FROM " + s + " " + AttributeMatcher.gB(this.k.y, ""));
				}
				else if (this.k.s == RowFilterDataAccess.YX.ConnectionProperty)
				{
					parser = SqlParser.Parse("SELECT * FROM " + s);
					parser.GetSelect().AddCondition(new SqlCriteria(new SqlGeneralColumn(table, this.k.A), ComparisonType.EQUAL, new SqlValueExpression(new SqlValue(SqlValueType.STRING, this.p.GetConnectionProperty(this.k.D))))
					);
				}
				else if (this.k.s == RowFilterDataAccess.YX.ValueList)
				{
					SqlCollection<SqlExpression> values = new SqlCollection<SqlExpression>();
					for (int i = 0; i < this.k.iax.Length; i++)
					{
						values.Add(new SqlValueExpression(SqlValueType.STRING, this.k.iax[i]));
					}
					parser = SqlParser.Parse("SELECT * FROM " + s);
					parser.GetSelect().AddCondition(new SqlCriteria(new SqlGeneralColumn(table, this.k.A), ComparisonType.IN, new SqlExpressionList((SqlExpression[])values.ToArray(typeof(SqlExpression)))));
				}
				else if (this.k.s == RowFilterDataAccess.YX.SubQuery)
				{
					SqlTable table2 = new SqlTable(this.T, this.B, this.k.g);
					parser = SqlParser.Parse("SELECT * FROM " + s + " WHERE " + RowFilterDataAccess.BuildColumnSql(table, this.k.A) + " IN ( SELECT " + RowFilterDataAccess.BuildColumnSql(table2, this.k.N) + " FROM " + RowFilterDataAccess.BuildTableClause(table2) + " " + AttributeMatcher.gB(this.k.y, "") + ")");
				}
				else
				{
					if (this.k.s != RowFilterDataAccess.YX.MultiColumnSubQuery)
					{
						return null;
					}
					SqlTable table3 = new SqlTable(this.T, this.B, this.k.g);
					parser = SqlParser.Parse("SELECT * FROM " + s + " WHERE (" + RowFilterDataAccess.BuildColumnsSql(table, this.k.iav) + ") IN ( SELECT " + RowFilterDataAccess.BuildColumnsSql(table3, this.k.iaw) + " FROM " + RowFilterDataAccess.BuildTableClause(table3) + " " + AttributeMatcher.gB(this.k.y, "") + ")");
				}
				parser.Normalize(NormalizationOption.BuildNormalizationOption(new string[]{"ResolveTableAlias"}), this.p);
				new LtB(this.p).Modify(parser);
				RowFilterDataAccess.ApplyColumnInfo(this.p, parser);
				return parser.GetSelect().GetCriteria();
			}
		}

		private sealed partial class QueryStatementCollector : SqlModifier
		{
			public QueryStatementCollector(SqlParser parser) : base()
			{
				this.A = new ItemList<SqlQueryStatement>();
				this.ibd = parser;
			}

			protected override bool Modify(SqlStatement statement)
			{
				// Each query statement is added before its children are visited, so an outer
				// statement comes before the statements nested in it.
				if (statement is SqlQueryStatement)
				{
					this.A.Add((SqlQueryStatement)statement);
				}
				return base.Modify(statement);
			}

			public ItemList<SqlQueryStatement> CollectQueries()
			{
				try
				{
					// Any traversal failure is rethrown as ParseException; the returned list is
					// the one ApplyRowPolicies iterates.
					this.Modify(this.ibd);
				}
				catch (Exception ex)
				{
					throw new ParseException("", AttributeMatcher.fy(ex));
				}
				return this.A;
			}
		}
	}
}
