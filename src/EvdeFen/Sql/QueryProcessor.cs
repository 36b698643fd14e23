using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvdeFen.Sql{
	/// <summary>
	/// Runs a SELECT on the client over the rows a source returned: WHERE, GROUP BY with COUNT,
	/// SUM, AVG, MIN and MAX, HAVING, the select list (columns, *, aliases, expressions and
	/// functions), DISTINCT, ORDER BY (by column, alias or position) and OFFSET/LIMIT. Steps the
	/// source has already done are named in doneBySource and left out.
	/// </summary>
	public static class QueryProcessor{
		private sealed class Candidate{
			internal object[] Source;
			internal IDictionary<string, object> Aggregates;
			internal object[] Projected;
		}

		public static RowsResultSet Execute(SqlQueryStatement query, IResultSet source, IDataConnection connection){
			return Execute(query, source, connection, null, null);
		}

		public static RowsResultSet Execute(SqlQueryStatement query, IResultSet source, IDataConnection connection, ICollection<OperationRank> doneBySource, Func<SqlQueryStatement, List<object[]>> subQuery){
			// A RowsResultSet is used as it is; any other source is read in full before any step
			// runs.
			RowsResultSet rows = source as RowsResultSet ?? RowsResultSet.ReadAll(source);
			ColumnInfo[] metadata = rows.GetMetadata();
			// The rows of one table go by the alias the statement gives it (t.Name in FROM Tickets t), as ReadTable's of a join do.
			SqlTable from = query.GetTable();
			// Only a single aliased table is relabelled. A join's metadata already carries its
			// tables, so it is kept.
			if (from != null && from.HasAlias() && !from.HasJoin()) metadata = Array.ConvertAll(metadata, c => (ColumnInfo)MetaInfo.CreateFrom(c.GetOrdinal(), null, from.GetAlias(), null, null, c));
			ICollection<OperationRank> done = doneBySource ?? new OperationRank[0];
			RowEvaluator evaluator = new RowEvaluator(metadata, connection, subQuery);

			List<object[]> filtered = new List<object[]>();
			foreach (object[] row in rows.Rows()) {
				evaluator.SetRow(row, null);
				// When the source did WHERE, every row is kept without evaluating the criteria.
				if (done.Contains(OperationRank.Where) || evaluator.Test(query.GetCriteria())) {
					filtered.Add(row);
				}
			}

			// Aggregates are gathered from the select list, HAVING and ORDER BY, so all of them
			// are computed per group before any of those is evaluated.
			List<SqlFormulaColumn> aggregates = new List<SqlFormulaColumn>();
			foreach (SqlColumn column in query.GetColumns()) {
				CollectAggregates(column, aggregates);
			}
			CollectAggregates(query.GetHavingClause(), aggregates);
			foreach (SqlOrderSpec spec in query.GetOrderBy()) {
				CollectAggregates(spec.GetExpr(), aggregates);
			}

			List<Candidate> candidates = new List<Candidate>();
			// Any aggregate turns the query into a grouped one even without GROUP BY, so SELECT
			// COUNT(*) gives one row.
			if ((aggregates.Count > 0 || query.GetGroupBy().Size() > 0) && !done.Contains(OperationRank.Grouping)) {
				foreach (List<object[]> group in Group(filtered, query.GetGroupBy(), evaluator)) {
					Candidate candidate = new Candidate();
					// A group is empty only when there is no GROUP BY and no row passed WHERE. An
					// all-null row then stands in, so COUNT(*) still yields one row with 0.
					candidate.Source = group.Count > 0 ? group[0] : new object[metadata.Length];
					candidate.Aggregates = Aggregate(aggregates, group, evaluator);
					evaluator.SetRow(candidate.Source, candidate.Aggregates);
					// HAVING is evaluated over the group's first row and its aggregates; a null
					// HAVING lets every group pass.
					if (evaluator.Test(query.GetHavingClause())) {
						candidates.Add(candidate);
					}
				}
			} else {
				foreach (object[] row in filtered) {
					Candidate candidate = new Candidate();
					candidate.Source = row;
					candidates.Add(candidate);
				}
			}

			// When the source did the select list, rows and metadata pass through unprojected.
			bool project = !done.Contains(OperationRank.SelectListItem);
			List<bool> computed = new List<bool>();
			// ProjectMetadata fills computed with one flag per output column, which
			// FixComputedTypes reads by the same index.
			ColumnInfo[] outMetadata = project ? ProjectMetadata(query, metadata, evaluator, computed) : metadata;
			foreach (Candidate candidate in candidates) {
				evaluator.SetRow(candidate.Source, candidate.Aggregates);
				candidate.Projected = project ? Project(query, metadata, evaluator) : candidate.Source;
			}
			if (project) {
				FixComputedTypes(outMetadata, computed, candidates);
			}

			// DISTINCT compares projected values and keeps the first row of each. It runs before
			// ORDER BY and OFFSET, and always, since done is not asked about it.
			if (query.IsDistinct()) {
				HashSet<string> seen = new HashSet<string>();
				candidates = candidates.FindAll(c => seen.Add(KeyOf(c.Projected)));
			}

			if (query.GetOrderBy().Size() > 0 && !done.Contains(OperationRank.OrderBy)) {
				candidates = Sort(candidates, query, evaluator);
			}

			// A negative offset counts as 0 and a negative limit as none. Offset 2 and limit 3
			// over 10 rows give rows 2, 3 and 4.
			int offset = done.Contains(OperationRank.Offset) ? 0 : Math.Max(query.GetOffset(), 0);
			int limit = done.Contains(OperationRank.Limit) ? -1 : query.GetLimit();
			List<object[]> result = new List<object[]>();
			for (int i = offset; i < candidates.Count && (limit < 0 || result.Count < limit); i++) {
				result.Add(candidates[i].Projected);
			}
			return new RowsResultSet(outMetadata, result);
		}

		/// <summary>
		/// Binds the values of parameters to the statement's parameter markers: the n-th ? to the
		/// parameter named n (from 1) or else the n-th parameter, @name by name (ignoring case and
		/// marker). A marker without a value stays unbound.
		/// </summary>
		public static void BindParameters(SqlStatement statement, QueryParameterCollection parameters){
			if (parameters == null) {
				return;
			}
			int position = 0;
			foreach (SqlValueExpression marker in statement.GetParameterList()) {
				if (!marker.IsParameter()) {
					continue;
				}
				QueryParameter parameter;
				if (marker.IsAnonymousParameter()) {
					// position counts only anonymous markers. The name "1", "2" and so on is tried
					// first, and the position in the collection only when no parameter has that
					// name.
					parameter = parameters.Find((position + 1).ToString(CultureInfo.InvariantCulture));
					if (parameter == null && position < parameters.Size()) {
						parameter = parameters.Get(position);
					}
					position++;
				} else {
					parameter = parameters.Find(marker.GetParameterName());
				}
				if (parameter != null) {
					// When no parameter is found, the marker keeps whatever value it had.
					marker.UpdateValue(new SqlValue(parameter.GetDataType(), parameter.GetOriginalValue(), SqlValue.DEFAULTDATETIMEFORMATS));
				}
			}
		}

		private static void CollectAggregates(SqlExpression expr, List<SqlFormulaColumn> found){
			if (expr == null) {
				return;
			}
			SqlFormulaColumn formula = expr as SqlFormulaColumn;
			if (formula != null) {
				// The search does not go inside an aggregate, so an aggregate nested in another is
				// not collected on its own.
				if (formula.IsAggregate()) {
					found.Add(formula);
					return;
				}
				foreach (SqlExpression parameter in formula.GetParameters()) {
					CollectAggregates(parameter, found);
				}
			} else if (expr is SqlOperationExpression) {
				CollectAggregates(((SqlOperationExpression)expr).GetLeft(), found);
				CollectAggregates(((SqlOperationExpression)expr).GetRight(), found);
			} else if (expr is SqlCondition) {
				CollectAggregates(((SqlCondition)expr).GetLeft(), found);
				CollectAggregates(((SqlCondition)expr).GetRight(), found);
			} else if (expr is SqlConditionNot) {
				CollectAggregates(((SqlConditionNot)expr).GetCondition(), found);
			} else if (expr is SqlCriteria) {
				CollectAggregates(((SqlCriteria)expr).GetLeft(), found);
				CollectAggregates(((SqlCriteria)expr).GetRight(), found);
			} else if (expr is SqlColumn && !(expr is SqlGeneralColumn)) {
				CollectAggregates(((SqlColumn)expr).GetExpr(), found);
			}
		}

		private static List<List<object[]>> Group(List<object[]> rows, SqlCollection<SqlExpression> groupBy, RowEvaluator evaluator){
			List<List<object[]>> groups = new List<List<object[]>>();
			Dictionary<string, List<object[]>> byKey = new Dictionary<string, List<object[]>>();
			// With no GROUP BY, all rows form one group, even when there are none.
			if (groupBy.Size() == 0) {
				groups.Add(rows);
				return groups;
			}
			foreach (object[] row in rows) {
				evaluator.SetRow(row, null);
				object[] key = new object[groupBy.Size()];
				for (int i = 0; i < key.Length; i++) {
					key[i] = evaluator.ValueOf(groupBy.Get(i));
				}
				// Keys carry the value's type name, so an int 1 and a long 1 fall into different
				// groups; all nulls fall into one.
				string text = KeyOf(key);
				List<object[]> group;
				if (!byKey.TryGetValue(text, out group)) {
					group = new List<object[]>();
					byKey[text] = group;
					groups.Add(group);
				}
				group.Add(row);
			}
			return groups;
		}

		private static IDictionary<string, object> Aggregate(List<SqlFormulaColumn> aggregates, List<object[]> group, RowEvaluator evaluator){
			Dictionary<string, object> values = new Dictionary<string, object>();
			SqlBuilder builder = SqlBuilder.CreateBuilder();
			foreach (SqlFormulaColumn formula in aggregates) {
				// Keyed by the built SQL text, so an aggregate repeated in select, HAVING and
				// ORDER BY is computed once. RowEvaluator.Formula looks it up by the same text.
				string key = builder.BuildExpression(formula);
				if (values.ContainsKey(key)) {
					continue;
				}
				string name = formula.GetColumnName().ToUpperInvariant();
				SqlExpression argument = formula.GetParameters().Size() > 0 ? formula.GetParameters().Get(0) : null;
				// With no argument or *, every row counts as a value, nulls included.
				bool all = argument == null || argument is SqlWildcardColumn;
				List<object> items = new List<object>();
				HashSet<string> seen = new HashSet<string>();
				foreach (object[] row in group) {
					evaluator.SetRow(row, null);
					object value = all ? (object)true : evaluator.ValueOf(argument);
					// Null values are skipped. With DISTINCT, only the first of each typed value
					// is kept.
					if (value != null && (!formula.IsDistinct() || seen.Add(KeyOf(new object[] { value })))) {
						items.Add(value);
					}
				}
				values[key] = Compute(name, items);
			}
			return values;
		}

		private static object Compute(string name, List<object> items){
			// COUNT over no values gives 0; every other aggregate gives null.
			if (name == "COUNT") {
				return items.Count;
			}
			if (items.Count == 0) {
				return null;
			}
			if (name == "MIN" || name == "MAX") {
				object best = items[0];
				foreach (object item in items) {
					// On ties the earlier item is kept.
					int order = SqlValueComparer.Order(item, best);
					if (name == "MIN" ? order < 0 : order > 0) {
						best = item;
					}
				}
				return best;
			}
			bool integral = true;
			decimal sum = 0;
			foreach (object item in items) {
				if (!(item is int || item is long || item is short || item is byte)) {
					integral = false;
				}
				// Values are summed as decimal. A value that does not convert, or a sum past
				// decimal's range, throws.
				sum += (decimal)SqlValueComparer.ConvertTo(item, (int)DataType.DECIMAL);
			}
			if (name == "AVG") {
				// AVG is always a double: AVG of 1 and 2 is 1.5.
				return (double)(sum / items.Count);
			}
			// SUM of whole numbers is a long (2 and 3 give 5L); any other type makes it a double
			// (2 and 1.5 give 3.5). A whole sum beyond long's range throws OverflowException.
			return integral ? (object)(long)sum : (double)sum;
		}

		/// <summary>
		/// The metadata of the select list; computed tells for each column whether it is computed
		/// rather than taken from the source.
		/// </summary>
		private static ColumnInfo[] ProjectMetadata(SqlQueryStatement query, ColumnInfo[] metadata, RowEvaluator evaluator, List<bool> computed){
			List<ColumnInfo> result = new List<ColumnInfo>();
			foreach (SqlColumn column in query.GetColumns()) {
				if (column is SqlWildcardColumn) {
					for (int i = 0; i < metadata.Length; i++) {
						if (InTable(metadata[i], column.GetTable())) {
							// Each column that * expands to keeps the source metadata under its
							// new ordinal.
							result.Add(new ColumnInfo(result.Count, metadata[i]));
							computed.Add(false);
						}
					}
					continue;
				}
				// Only general columns are looked up. An unknown one throws here, before any row
				// is projected.
				int index = column is SqlGeneralColumn ? evaluator.IndexOf(column) : -1;
				if (column is SqlGeneralColumn && index < 0) {
					throw new InvalidOperationException("Column '" + column.GetColumnName() + "' was not found.");
				}
				if (index >= 0) {
					ColumnInfo info = metadata[index];
					result.Add(MetaInfo.CreateFrom(result.Count, info.GetTableName(), info.GetTableAlias(), info.GetColumnName(), column.GetAlias(), info));
					computed.Add(false);
				} else {
					string name = column.GetAlias() ?? SqlBuilder.CreateBuilder().BuildExpression(column);
					// A computed column starts as VARCHAR(2000); FixComputedTypes replaces this
					// once values exist.
					result.Add(new MetaInfo(result.Count, null, null, null, null, name, name, (int)DataType.VARCHAR, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null));
					computed.Add(true);
				}
			}
			return result.ToArray();
		}

		private static object[] Project(SqlQueryStatement query, ColumnInfo[] metadata, RowEvaluator evaluator){
			List<object> values = new List<object>();
			foreach (SqlColumn column in query.GetColumns()) {
				if (column is SqlWildcardColumn) {
					for (int i = 0; i < metadata.Length; i++) {
						if (InTable(metadata[i], column.GetTable())) {
							values.Add(evaluator.ValueAt(i));
						}
					}
					continue;
				}
				values.Add(evaluator.ValueOf(column));
			}
			return values.ToArray();
		}

		/// <summary>
		/// Gives computed columns the data type of their first value.
		/// </summary>
		private static void FixComputedTypes(ColumnInfo[] metadata, List<bool> computed, List<Candidate> candidates){
			for (int i = 0; i < metadata.Length; i++) {
				if (!computed[i]) {
					continue;
				}
				foreach (Candidate candidate in candidates) {
					object value = candidate.Projected[i];
					if (value != null) {
						ColumnInfo info = metadata[i];
						int type = RowEvaluator.DataTypeOf(value);
						// The type comes from the first non-null value only; a column that is null
						// in every row stays VARCHAR.
						metadata[i] = new MetaInfo(info.GetOrdinal(), null, null, null, null, info.GetColumnName(), info.GetColumnAlias(), type, 0, type == (int)DataType.VARCHAR ? 2000 : 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
						break;
					}
				}
			}
		}

		private static bool InTable(ColumnInfo info, SqlTable table){
			// An unqualified *, or a column with no table name or alias, matches every table.
			if (table == null || (info.GetTableAlias() == null && info.GetTableName() == null)) {
				return true;
			}
			string alias = table.GetAlias();
			return string.Equals(alias, info.GetTableAlias(), StringComparison.OrdinalIgnoreCase) || string.Equals(alias, info.GetTableName(), StringComparison.OrdinalIgnoreCase);
		}

		private static List<Candidate> Sort(List<Candidate> candidates, SqlQueryStatement query, RowEvaluator evaluator){
			SqlCollection<SqlOrderSpec> orderBy = query.GetOrderBy();
			List<KeyValuePair<object[], Candidate>> keyed = new List<KeyValuePair<object[], Candidate>>();
			foreach (Candidate candidate in candidates) {
				object[] keys = new object[orderBy.Size()];
				for (int k = 0; k < keys.Length; k++) {
					keys[k] = SortKey(orderBy.Get(k).GetExpr(), query, candidate, evaluator);
				}
				keyed.Add(new KeyValuePair<object[], Candidate>(keys, candidate));
			}
			Comparer<object[]> comparer = Comparer<object[]>.Create((a, b) => CompareKeys(a, b, orderBy));
			// Keys are computed once per row. OrderBy is a stable sort, so rows with equal keys
			// keep their order.
			return keyed.OrderBy(pair => pair.Key, comparer).Select(pair => pair.Value).ToList();
		}

		private static int CompareKeys(object[] a, object[] b, SqlCollection<SqlOrderSpec> orderBy){
			for (int k = 0; k < a.Length; k++) {
				int order = SqlValueComparer.Order(a[k], b[k]);
				if (order != 0) {
					return orderBy.Get(k).GetOrder() == SortOrder.Desc ? -order : order;
				}
			}
			return 0;
		}

		private static object SortKey(SqlExpression expr, SqlQueryStatement query, Candidate candidate, RowEvaluator evaluator){
			SqlValueExpression position = expr as SqlValueExpression;
			// A number literal is a position from 1: ORDER BY 2 sorts by the second select column.
			// A parameter is never read as a position.
			if (position != null && !position.IsParameter() && position.Evaluate().GetValueType() == SqlValueType.NUMBER) {
				int index = position.Evaluate().GetValueAsInt(0) - 1;
				if (index < 0 || index >= candidate.Projected.Length) {
					throw new InvalidOperationException("ORDER BY position " + (index + 1) + " is not in the select list.");
				}
				return candidate.Projected[index];
			}
			SqlGeneralColumn named = expr as SqlGeneralColumn;
			// An unqualified name matches a select-list alias before any source column of the same
			// name.
			if (named != null && named.GetTable() == null) {
				SqlCollection<SqlColumn> columns = query.GetColumns();
				for (int i = 0; i < columns.Size() && i < candidate.Projected.Length; i++) {
					if (columns.Get(i).HasAlias() && string.Equals(columns.Get(i).GetAlias(), named.GetColumnName(), StringComparison.OrdinalIgnoreCase)) {
						return candidate.Projected[i];
					}
				}
			}
			// Anything else is evaluated over the source row and the group's aggregates, so it may
			// name columns outside the select list.
			evaluator.SetRow(candidate.Source, candidate.Aggregates);
			return evaluator.ValueOf(expr);
		}

		private static string KeyOf(object[] values){
			List<string> parts = new List<string>();
			foreach (object value in values) {
				// Each value is prefixed with its type name, so values of different types never
				// give the same key.
				parts.Add(value == null ? "\u0000" : value.GetType().Name + ":" + SqlValueComparer.ToText(value));
			}
			return string.Join("\u0001", parts.ToArray());
		}
	}
}
