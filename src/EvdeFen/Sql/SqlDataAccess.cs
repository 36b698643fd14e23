using System;
using System.Collections.Generic;
using HubSpotConnector;

namespace EvdeFen.Sql{
	/// <summary>
	/// The SQL engine in front of a source data access. A SELECT has its parameters bound and goes
	/// to the source, table by table for a join; what the source does not do itself (as the
	/// connection's IQueryEvaluation tells, everything when there is none) is done here over the
	/// rows it returns: joins, WHERE, grouping, the select list, DISTINCT, ORDER BY, OFFSET/LIMIT,
	/// UNION and sub-queries. Other statements pass to the source with their parameters bound.
	/// A NATURAL JOIN joins on the related columns (GetRelatedColumns) of the tables of the query
	/// taken in by j, or else on the columns of the same name.
	/// </summary>
	public class SqlDataAccess : ProxyIDataAccess{
		/// <summary>
		/// A column of a table that refers to a column of another table.
		/// </summary>
		public class ColumnLink{
			private readonly string _columnName;
			private readonly string _refTableName;
			private readonly string _refColumnName;

			public ColumnLink(string columnName, string refTableName, string refColumnName){
				_columnName = columnName;
				_refTableName = refTableName;
				_refColumnName = refColumnName;
			}

			public string GetColumnName(){ return _columnName; }
			public string GetRefTableName(){ return _refTableName; }
			public string GetRefColumnName(){ return _refColumnName; }
		}

		private readonly Dictionary<string, SchemaList<ColumnLink>> _links = new Dictionary<string, SchemaList<ColumnLink>>(StringComparer.OrdinalIgnoreCase);

		public SqlDataAccess(IDataConnection connection, IDataAccess next) : base(connection, next){
		}

		/// <summary>
		/// The columns of tableName that refer to other tables; none unless a subclass knows them.
		/// </summary>
		public virtual SchemaList<ColumnLink> GetRelatedColumns(string tableName){
			return new SchemaList<ColumnLink>();
		}

		public override IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection commandParameters, int behavior){
			SQLQuery query = statement.GetQuery();
			SqlParser parser = query == null ? null : query.GetQuery();
			if (parser == null) {
				return base.ExecuteQuery(statement, commandParameters, behavior);
			}
			QueryProcessor.BindParameters(parser.GetStatement(), commandParameters);
			SqlQueryStatement select = parser.GetSelect();
			if (select == null) {
				return base.ExecuteQuery(statement, commandParameters, behavior);
			}
			return Run(select, statement, commandParameters, behavior);
		}

		private IResultSet Run(SqlQueryStatement select, IDataStatement statement, QueryParameterCollection parameters, int behavior){
			Func<SqlQueryStatement, List<object[]>> subQuery = q => new List<object[]>(((RowsResultSet)Run(q, null, parameters, behavior)).Rows());
			SqlSelectUnionStatement union = select as SqlSelectUnionStatement;
			if (union != null) {
				RowsResultSet left = (RowsResultSet)Run(union.GetLeft(), null, parameters, behavior);
				RowsResultSet right = (RowsResultSet)Run(union.GetRight(), null, parameters, behavior);
				List<object[]> rows = new List<object[]>(left.Rows());
				rows.AddRange(right.Rows());
				SqlSelectStatement outer = new SqlSelectStatement(union.GetDialect());
				outer.SetDistinct(union.GetUnionType() == UnionType.UNION);
				SqlCollection<SqlColumn> all = new SqlCollection<SqlColumn>();
				all.Add(new SqlWildcardColumn());
				outer.SetColumns(all);
				outer.SetOrderBy(union.GetOrderBy());
				outer.SetLimitExpr(union.GetLimitExpr());
				outer.SetOffsetExpr(union.GetOffsetExpr());
				return QueryProcessor.Execute(outer, new RowsResultSet(left.GetMetadata(), rows), _connObj, null, subQuery);
			}
			SqlTable table = select.GetTable();
			if (table == null || (table.IsSourceTable() && SqlUtilities.IsNoTable(table.GetName()))) {
				List<object[]> one = new List<object[]>();
				one.Add(new object[0]);
				return QueryProcessor.Execute(select, new RowsResultSet(new ColumnInfo[0], one), _connObj, null, subQuery);
			}
			if (table.HasJoin() || table.IsNestedQueryTable() || table.IsNestedJoinTable() || statement == null) {
				return QueryProcessor.Execute(select, ReadJoined(table, parameters, behavior, subQuery), _connObj, null, subQuery);
			}
			IResultSet source = base.ExecuteQuery(statement, parameters, behavior);
			return QueryProcessor.Execute(select, source, _connObj, DoneBySource(statement.GetQuery()), subQuery);
		}

		/// <summary>
		/// The rows of the FROM clause: each table read in full and joined to the ones before it.
		/// </summary>
		private RowsResultSet ReadJoined(SqlTable table, QueryParameterCollection parameters, int behavior, Func<SqlQueryStatement, List<object[]>> subQuery){
			RowsResultSet result = ReadTable(table, parameters, behavior);
			List<SqlTable> joined = new List<SqlTable>();
			joined.Add(table);
			for (SqlJoin join = table.GetJoin(); join != null; join = join.GetTable().GetJoin()) {
				RowsResultSet right = ReadTable(join.GetTable(), parameters, behavior);
				SqlConditionNode condition = join.GetCondition();
				if (condition == null && join.GetJoinType() == JoinType.NATURAL) {
					condition = NaturalCondition(joined, join.GetTable(), result.GetMetadata(), right.GetMetadata());
				}
				result = Join(result, right, join.GetJoinType(), condition, subQuery);
				joined.Add(join.GetTable());
			}
			return result;
		}

		/// <summary>
		/// Takes in the query the next ExecuteQuery runs: asks GetRelatedColumns for each of its
		/// source tables, whose links then join those tables in a NATURAL JOIN.
		/// </summary>
		protected internal void j(SQLQuery query){
			_links.Clear();
			SqlParser parser = query == null ? null : query.GetQuery();
			if (parser == null || parser.GetStatement() == null) {
				return;
			}
			foreach (SqlTable table in SqlUtilities.GetSourceTables(parser.GetStatement())) {
				if (table.GetName() != null && !_links.ContainsKey(table.GetName())) {
					_links[table.GetName()] = GetRelatedColumns(table.GetName());
				}
			}
		}

		/// <summary>
		/// The condition of a NATURAL JOIN of right to the tables before it: the related-column
		/// links between them, or else equality of the columns of the same name.
		/// </summary>
		private SqlConditionNode NaturalCondition(List<SqlTable> left, SqlTable right, ColumnInfo[] leftMetadata, ColumnInfo[] rightMetadata){
			SqlConditionNode condition = null;
			foreach (SqlTable table in left) {
				foreach (KeyValuePair<SqlTable, SqlTable> pair in new[] { new KeyValuePair<SqlTable, SqlTable>(right, table), new KeyValuePair<SqlTable, SqlTable>(table, right) }) {
					SchemaList<ColumnLink> links;
					if (pair.Key.GetName() == null || !_links.TryGetValue(pair.Key.GetName(), out links)) {
						continue;
					}
					foreach (ColumnLink link in links) {
						if (string.Equals(link.GetRefTableName(), pair.Value.GetName(), StringComparison.OrdinalIgnoreCase)) {
							condition = And(condition, new SqlCriteria(new SqlGeneralColumn(new SqlTable(pair.Key.GetAlias()), link.GetColumnName()), ComparisonType.EQUAL, new SqlGeneralColumn(new SqlTable(pair.Value.GetAlias()), link.GetRefColumnName())));
						}
					}
				}
			}
			if (condition != null) {
				return condition;
			}
			foreach (ColumnInfo r in rightMetadata) {
				foreach (ColumnInfo l in leftMetadata) {
					if (string.Equals(l.GetColumnName(), r.GetColumnName(), StringComparison.OrdinalIgnoreCase)) {
						condition = And(condition, new SqlCriteria(new SqlGeneralColumn(new SqlTable(l.GetTableAlias()), l.GetColumnName()), ComparisonType.EQUAL, new SqlGeneralColumn(new SqlTable(r.GetTableAlias()), r.GetColumnName())));
						break;
					}
				}
			}
			return condition;
		}

		private static SqlConditionNode And(SqlConditionNode left, SqlConditionNode right){
			return left == null ? right : new SqlCondition(left, SqlLogicalOperator.And, right);
		}

		private RowsResultSet ReadTable(SqlTable table, QueryParameterCollection parameters, int behavior){
			RowsResultSet rows;
			if (table.IsNestedQueryTable()) {
				rows = (RowsResultSet)Run(table.GetQuery(), null, parameters, behavior);
			} else if (table.IsNestedJoinTable()) {
				rows = ReadJoined(table.GetNestedJoin(), parameters, behavior, null);
			} else {
				SqlSelectStatement all = new SqlSelectStatement(null);
				SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
				columns.Add(new SqlWildcardColumn());
				all.SetColumns(columns);
				all.SetTable(new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), null, null, null, table.GetTableValueFunction(), null, null));
				IDataStatement statement = CreateStatement(new SQLQuery(new SqlParser(all), 1));
				rows = RowsResultSet.ReadAll(base.ExecuteQuery(statement, parameters, behavior));
			}
			ColumnInfo[] metadata = rows.GetMetadata();
			ColumnInfo[] aliased = new ColumnInfo[metadata.Length];
			for (int i = 0; i < metadata.Length; i++) {
				aliased[i] = MetaInfo.CreateFrom(i, metadata[i].GetTableName() ?? table.GetName(), table.GetAlias(), metadata[i].GetColumnName(), metadata[i].GetColumnAlias(), metadata[i]);
			}
			return new RowsResultSet(aliased, rows.Rows());
		}

		private RowsResultSet Join(RowsResultSet left, RowsResultSet right, JoinType type, SqlConditionNode condition, Func<SqlQueryStatement, List<object[]>> subQuery){
			ColumnInfo[] metadata = new ColumnInfo[left.GetMetadata().Length + right.GetMetadata().Length];
			left.GetMetadata().CopyTo(metadata, 0);
			right.GetMetadata().CopyTo(metadata, left.GetMetadata().Length);
			RowEvaluator evaluator = new RowEvaluator(metadata, _connObj, subQuery);
			List<object[]> rows = new List<object[]>();
			bool[] rightMatched = new bool[right.Rows().Count];
			foreach (object[] l in left.Rows()) {
				bool matched = false;
				for (int r = 0; r < right.Rows().Count; r++) {
					object[] row = Combine(l, right.Rows()[r], metadata.Length);
					evaluator.SetRow(row, null);
					if (condition == null || evaluator.Test(condition)) {
						rows.Add(row);
						matched = true;
						rightMatched[r] = true;
					}
				}
				if (!matched && (type == JoinType.LEFT || type == JoinType.FULL)) {
					rows.Add(Combine(l, null, metadata.Length));
				}
			}
			if (type == JoinType.RIGHT || type == JoinType.FULL) {
				for (int r = 0; r < rightMatched.Length; r++) {
					if (!rightMatched[r]) {
						rows.Add(Combine(new object[left.GetMetadata().Length], right.Rows()[r], metadata.Length));
					}
				}
			}
			return new RowsResultSet(metadata, rows);
		}

		private static object[] Combine(object[] left, object[] right, int length){
			object[] row = new object[length];
			left.CopyTo(row, 0);
			if (right != null) {
				right.CopyTo(row, left.Length);
			}
			return row;
		}

		/// <summary>
		/// The steps of the query the source does itself, as the connection's IQueryEvaluation
		/// tells: all for a complete result, all but the unsupported ones otherwise, none without
		/// an evaluation.
		/// </summary>
		private ICollection<OperationRank> DoneBySource(SQLQuery query){
			List<OperationRank> done = new List<OperationRank>();
			object option = _connObj == null ? null : _connObj.GetDbOption(DbOptions.QueryEvaluation);
			IQueryEvaluation evaluation = option as IQueryEvaluation;
			if (evaluation == null && option is Type) {
				evaluation = (IQueryEvaluation)Activator.CreateInstance((Type)option, true);
			}
			if (evaluation == null) {
				return done;
			}
			evaluation.SetConnection(_connObj);
			IQueryEvaluationResult result = evaluation.CanExecute(query);
			LookupTable<OperationRank, SchemaList<object>> unsupported = result.GetUnsupportedOperations();
			foreach (OperationRank rank in Enum.GetValues(typeof(OperationRank))) {
				if (result.GetResultInfo() == ResultInfo.Complete || unsupported == null || !unsupported.ContainsKey(rank)) {
					done.Add(rank);
				}
			}
			return done;
		}
	}
}
