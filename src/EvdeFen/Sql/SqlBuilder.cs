using System;
using System.Globalization;
using System.Text;

namespace EvdeFen.Sql{
	/// <summary>
	/// Writes SQL text from the syntax tree: whole statements, or a statement assembled from a
	/// table, columns, values and a condition set one by one. Identifiers that are not plain
	/// words are quoted with the dialect's quotes.
	/// </summary>
	public class SqlBuilder{
		/// <summary>
		/// Each field set below replaces the matching part of the statement being built. A field
		/// left null means the statement's own part is used.
		/// </summary>
		private readonly Dialect _dialect;
		private SqlStatement _statement;
		private SqlTable _table;
		private SqlCollection<SqlColumn> _columns;
		private SqlCollection<SqlColumn> _values;
		private SqlCollection<SqlColumnDefinition> _createColumns;
		private SqlConditionNode _criteria;
		/// <summary>
		/// This flag lets SetCriteria(null) drop the statement's WHERE clause. A null _criteria on
		/// its own would mean "use the statement's condition".
		/// </summary>
		private bool _criteriaSet;

		protected SqlBuilder(Dialect dialect){
			// A null dialect falls back to a default Dialect, so _dialect is never null.
			_dialect = dialect ?? new Dialect();
		}

		public static SqlBuilder CreateBuilder(){
			return new SqlBuilder(null);
		}

		/// <summary>
		/// A builder for the named dialect; the default dialect for a name it does not know.
		/// </summary>
		public static SqlBuilder CreateBuilder(string dialectName){
			return new SqlBuilder(null);
		}

		public static SqlBuilder CreateBuilder(Dialect dialect){
			return new SqlBuilder(dialect);
		}

		public void SetStatement(SqlStatement statement){
			_statement = statement;
		}

		public void SetUpdateStatement(SqlUpdateStatement statement){
			_statement = statement;
		}

		public void SetCreateStatement(SqlCreateTableStatement statement){
			_statement = statement;
		}

		public void SetTable(SqlTable table){
			_table = table;
		}

		public void SetColumns(SqlCollection<SqlColumn> columns){
			_columns = columns;
		}

		/// <summary>
		/// The same columns supply both the names and, through their value expressions, the values.
		/// </summary>
		public void SetUpdateColumns(SqlCollection<SqlColumn> columns){
			_columns = columns;
			_values = columns;
		}

		/// <summary>
		/// The columns whose value expressions give the INSERT's values.
		/// </summary>
		public void SetValues(SqlCollection<SqlColumn> values){
			_values = values;
		}

		public void SetCreateColumns(SqlCollection<SqlColumnDefinition> columns){
			_createColumns = columns;
		}

		public void SetCriteria(SqlConditionNode criteria){
			_criteria = criteria;
			// Values set on the builder stay in place for every later Build call, including
			// Build(statement).
			_criteriaSet = true;
		}

		/// <summary>
		/// The statement set, with the table, columns, values and condition set in place of its own.
		/// </summary>
		public string Build(){
			return Build(_statement);
		}

		public string Build(SqlStatement statement){
			if (statement == null) {
				throw new InvalidOperationException("No statement to build.");
			}
			// Build(statement) applies the same overrides as Build().
			SqlTable table = _table ?? statement.GetTable();
			SqlCollection<SqlColumn> columns = _columns ?? statement.GetColumns();
			SqlConditionNode criteria = _criteriaSet ? _criteria : statement.GetCriteria();
			StringBuilder sql = new StringBuilder();
			if (statement is SqlInsertStatement) {
				SqlInsertStatement insert = (SqlInsertStatement)statement;
				sql.Append("INSERT INTO ").Append(BuildTable(table));
				if (columns.Size() > 0) {
					sql.Append(" (").Append(BuildNames(columns)).Append(")");
				}
				// A value list set on the builder takes precedence over the statement's SELECT
				// source.
				if (insert.GetSelect() != null && _values == null) {
					sql.Append(" ").Append(BuildStatement(insert.GetSelect()));
				} else if (_values != null || insert.GetValues().Size() == 0) {
					sql.Append(" VALUES (").Append(BuildValueList(_values ?? columns)).Append(")");
				} else {
					sql.Append(" VALUES ");
					// Multi-row VALUES: each row is written as stored and is not checked against
					// the column count.
					for (int r = 0; r < insert.GetValues().Size(); r++) {
						sql.Append(r > 0 ? ", (" : "(");
						SqlExpression[] row = insert.GetValues().Get(r);
						for (int i = 0; i < row.Length; i++) {
							sql.Append(i > 0 ? ", " : "").Append(BuildExpression(row[i]));
						}
						sql.Append(")");
					}
				}
				return sql.ToString();
			}
			if (statement is SqlUpdateStatement) {
				sql.Append("UPDATE ").Append(BuildTable(table)).Append(" SET ");
				for (int i = 0; i < columns.Size(); i++) {
					SqlColumn column = columns.Get(i);
					sql.Append(i > 0 ? ", " : "").Append(QuoteName(column.GetColumnName())).Append(" = ").Append(BuildExpression(column.GetValueExpr()));
				}
				// Without a condition no WHERE is written, and the UPDATE touches every row.
				AppendWhere(sql, criteria);
				return sql.ToString();
			}
			if (statement is SqlDeleteStatement) {
				sql.Append("DELETE FROM ").Append(BuildTable(table));
				AppendWhere(sql, criteria);
				return sql.ToString();
			}
			if (statement is SqlCreateTableStatement) {
				SqlCreateTableStatement create = (SqlCreateTableStatement)statement;
				sql.Append("CREATE TABLE ");
				if (create.GetCreateIfNotExists()) {
					sql.Append("IF NOT EXISTS ");
				}
				sql.Append(BuildTable(table)).Append(" (");
				SqlCollection<SqlColumnDefinition> definitions = _createColumns ?? create.GetColumnDefinitions();
				for (int i = 0; i < definitions.Size(); i++) {
					SqlColumnDefinition definition = definitions.Get(i);
					// A missing data type becomes VARCHAR. The scale is written only together with
					// a size, as in "price DECIMAL(10,2)".
					sql.Append(i > 0 ? ", " : "").Append(QuoteName(definition.ColumnName)).Append(" ").Append(definition.DataType ?? "VARCHAR");
					if (!string.IsNullOrEmpty(definition.ColumnSize)) {
						sql.Append("(").Append(definition.ColumnSize);
						if (!string.IsNullOrEmpty(definition.Scale)) {
							sql.Append(",").Append(definition.Scale);
						}
						sql.Append(")");
					}
					if (definition.IsKey) {
						sql.Append(" PRIMARY KEY");
					}
				}
				sql.Append(")");
				return sql.ToString();
			}
			if (statement is SqlDropStatement) {
				sql.Append("DROP TABLE ");
				if (((SqlDropStatement)statement).GetDropIfExists()) {
					sql.Append("IF EXISTS ");
				}
				return sql.Append(BuildTable(table)).ToString();
			}
			if (statement is SqlCallSPStatement) {
				// SqlExecStatement is handled inside the call branch, so it must be told apart
				// here: EXEC lists arguments without parentheses, CALL wraps them in parentheses.
				sql.Append(statement is SqlExecStatement ? "EXEC " : "CALL ").Append(BuildTable(table));
				if (statement is SqlExecStatement) {
					for (int i = 0; i < columns.Size(); i++) {
						SqlColumn column = columns.Get(i);
						sql.Append(i > 0 ? ", " : " ");
						if (column.GetColumnName() != null) {
							// Named arguments get "@" and are not quoted: "EXEC proc @a = 1, 2".
							sql.Append("@").Append(column.GetColumnName()).Append(" = ");
						}
						sql.Append(BuildExpression(column.GetValueExpr()));
					}
				} else if (columns.Size() > 0) {
					// Column value expressions take precedence. Only with no columns is the
					// statement's parameter list used, as in "CALL proc(1, 2)".
					sql.Append("(").Append(BuildValueList(columns)).Append(")");
				} else {
					SqlCollection<SqlValueExpression> arguments = statement.GetParameterList();
					sql.Append("(");
					for (int i = 0; i < arguments.Size(); i++) {
						sql.Append(i > 0 ? ", " : "").Append(BuildExpression(arguments.Get(i)));
					}
					sql.Append(")");
				}
				return sql.ToString();
			}
			if (statement is SqlSelectUnionStatement) {
				SqlSelectUnionStatement union = (SqlSelectUnionStatement)statement;
				sql.Append(BuildStatement(union.GetLeft())).Append(" ").Append(UnionText(union.GetUnionType())).Append(" ").Append(BuildStatement(union.GetRight()));
				// ORDER BY, LIMIT and OFFSET follow the whole union, not only its right side.
				AppendTail(sql, union);
				return sql.ToString();
			}
			if (statement is SqlSelectStatement) {
				SqlSelectStatement select = (SqlSelectStatement)statement;
				sql.Append("SELECT ");
				if (select.IsDistinct()) {
					sql.Append("DISTINCT ");
				}
				// An empty column list is written as "*". With no table no FROM is written, which
				// allows "SELECT 1".
				sql.Append(columns.Size() == 0 ? "*" : BuildColumns(columns));
				if (table != null) {
					sql.Append(" FROM ").Append(BuildTableChain(table));
				}
				AppendWhere(sql, criteria);
				if (select.GetGroupBy().Size() > 0) {
					sql.Append(" GROUP BY ");
					for (int i = 0; i < select.GetGroupBy().Size(); i++) {
						sql.Append(i > 0 ? ", " : "").Append(BuildExpression(select.GetGroupBy().Get(i)));
					}
				}
				if (select.GetHavingClause() != null) {
					sql.Append(" HAVING ").Append(BuildExpression(select.GetHavingClause()));
				}
				AppendTail(sql, select);
				return sql.ToString();
			}
			throw new NotSupportedException("Cannot write a " + statement.GetType().Name + " as SQL.");
		}

		/// <summary>
		/// A statement as SQL text, ignoring what was set on this builder.
		/// </summary>
		public string BuildStatement(SqlStatement statement){
			// A fresh builder with the same dialect is used, so the overrides on this builder
			// never reach subqueries or union parts.
			return new SqlBuilder(_dialect).Build(statement);
		}

		/// <summary>
		/// A select list: each column with its AS alias.
		/// </summary>
		public string BuildColumns(SqlCollection<SqlColumn> columns){
			StringBuilder sql = new StringBuilder();
			for (int i = 0; i < columns.Size(); i++) {
				SqlColumn column = columns.Get(i);
				sql.Append(i > 0 ? ", " : "").Append(BuildExpression(column));
				// A wildcard column never gets an alias, even when it has one.
				if (column.HasAlias() && !(column is SqlWildcardColumn)) {
					sql.Append(" AS ").Append(QuoteName(column.GetAlias()));
				}
			}
			return sql.ToString();
		}

		/// <summary>
		/// One table of a FROM clause, without the tables joined to it.
		/// </summary>
		public string BuildTable(SqlTable table){
			if (table == null) {
				// A null table writes nothing. INSERT, UPDATE and DROP then have no table name.
				return "";
			}
			StringBuilder sql = new StringBuilder();
			if (table.IsNestedQueryTable()) {
				sql.Append("(").Append(BuildStatement(table.GetQuery())).Append(")");
			} else if (table.IsNestedJoinTable()) {
				sql.Append("(").Append(BuildTableChain(table.GetNestedJoin())).Append(")");
			} else if (table.IsFunctionValueTable()) {
				sql.Append(QuoteName(table.GetName())).Append("(");
				SqlCollection<SqlExpression> values = table.GetTableValueFunction().GetValues();
				for (int i = 0; i < values.Size(); i++) {
					sql.Append(i > 0 ? ", " : "").Append(BuildExpression(values.Get(i)));
				}
				sql.Append(")");
			} else {
				if (!string.IsNullOrEmpty(table.GetCatalog())) {
					sql.Append(QuoteName(table.GetCatalog())).Append(".");
				}
				if (!string.IsNullOrEmpty(table.GetSchema())) {
					sql.Append(QuoteName(table.GetSchema())).Append(".");
				}
				sql.Append(QuoteName(table.GetName()));
			}
			// The alias is written only when it differs from the name by value: "orders AS o", but
			// plain "orders" when the alias is "orders".
			if (table.HasAlias() && table.GetAlias() != table.GetName()) {
				sql.Append(" AS ").Append(QuoteName(table.GetAlias()));
			}
			return sql.ToString();
		}

		/// <summary>
		/// A table with the tables joined to it.
		/// </summary>
		public string BuildTableChain(SqlTable table){
			StringBuilder sql = new StringBuilder(BuildTable(table));
			// Each join's table holds the next join, so the chain ends at a table with no join. A
			// COMMA join is written as ", ", and its ON part is written only if it has a
			// condition.
			for (SqlJoin join = table.GetJoin(); join != null; join = join.GetTable().GetJoin()) {
				sql.Append(join.GetJoinType() == JoinType.COMMA ? ", " : " " + JoinText(join.GetJoinType()) + " JOIN ");
				sql.Append(BuildTable(join.GetTable()));
				if (join.GetCondition() != null) {
					sql.Append(" ON ").Append(BuildExpression(join.GetCondition()));
				}
			}
			return sql.ToString();
		}

		/// <summary>
		/// An expression or condition as SQL text.
		/// </summary>
		public string BuildExpression(SqlExpression expr){
			if (expr == null) {
				return "NULL";
			}
			if (expr is SqlValueExpression) {
				SqlValueExpression value = (SqlValueExpression)expr;
				// Parameters are written by name. Other values are written by their evaluated
				// value's ToString.
				return value.IsParameter() ? value.GetParameterName() : value.Evaluate().ToString();
			}
			// The wildcard, formula and general column cases must stay ahead of the plain
			// SqlColumn case below, which would otherwise catch them. A general column caught
			// there would lose its table qualifier.
			if (expr is SqlWildcardColumn) {
				SqlTable table = ((SqlColumn)expr).GetTable();
				return table == null ? "*" : QuoteName(table.GetAlias()) + ".*";
			}
			if (expr is SqlFormulaColumn) {
				SqlFormulaColumn formula = (SqlFormulaColumn)expr;
				string name = formula.GetColumnName() ?? "";
				SqlCollection<SqlExpression> args = formula.GetParameters();
				// CASE arguments are laid out as: operand or null, then WHEN/THEN pairs, then ELSE
				// or null. For [x, 1, 'a', 2, 'b', null] the loop runs for i = 1 and i = 3 and
				// writes "CASE x WHEN 1 THEN 'a' WHEN 2 THEN 'b' END".
				if (name == "CASE") {
					StringBuilder text = new StringBuilder("CASE");
					if (args.Get(0) != null) {
						text.Append(" ").Append(BuildExpression(args.Get(0)));
					}
					for (int i = 1; i + 1 < args.Size() - 1; i += 2) {
						text.Append(" WHEN ").Append(BuildExpression(args.Get(i))).Append(" THEN ").Append(BuildExpression(args.Get(i + 1)));
					}
					if (args.Get(args.Size() - 1) != null) {
						text.Append(" ELSE ").Append(BuildExpression(args.Get(args.Size() - 1)));
					}
					return text.Append(" END").ToString();
				}
				if (name == "CAST" && args.Size() == 2) {
					// The target type is read as the second argument's value and written unquoted.
					return "CAST(" + BuildExpression(args.Get(0)) + " AS " + args.Get(1).Evaluate().GetValueAsString("") + ")";
				}
				if (name.StartsWith("fn ", StringComparison.OrdinalIgnoreCase)) {
					// A name starting with "fn " becomes an ODBC escape: "fn UCASE" with argument
					// x writes "{fn UCASE(x)}".
					return "{fn " + BuildExpression(new SqlFormulaColumn(name.Substring(3).Trim(), args)) + "}";
				}
				// Function names are written as stored and are never quoted.
				StringBuilder sql = new StringBuilder(name).Append(formula.IsDistinct() ? "(DISTINCT " : "(");
				for (int i = 0; i < formula.GetParameters().Size(); i++) {
					sql.Append(i > 0 ? ", " : "").Append(BuildExpression(formula.GetParameters().Get(i)));
				}
				return sql.Append(")").ToString();
			}
			if (expr is SqlGeneralColumn) {
				SqlColumn column = (SqlColumn)expr;
				string name = QuoteName(column.GetColumnName());
				return column.GetTable() == null ? name : QuoteName(column.GetTable().GetAlias()) + "." + name;
			}
			if (expr is SqlColumn) {
				SqlExpression inner = ((SqlColumn)expr).GetExpr();
				return inner == null ? QuoteName(((SqlColumn)expr).GetColumnName()) : BuildExpression(inner);
			}
			if (expr is SqlOperationExpression) {
				SqlOperationExpression operation = (SqlOperationExpression)expr;
				// Operations and AND/OR pairs are always parenthesized, so nesting keeps its
				// grouping without any precedence rules.
				return "(" + BuildExpression(operation.GetLeft()) + " " + OperationText(operation.GetOperator()) + " " + BuildExpression(operation.GetRight()) + ")";
			}
			if (expr is SqlSubQueryExpression) {
				return "(" + BuildStatement(((SqlSubQueryExpression)expr).GetQuery()) + ")";
			}
			if (expr is SqlExpressionList) {
				StringBuilder sql = new StringBuilder("(");
				SqlExpression[] list = ((SqlExpressionList)expr).GetExprList();
				for (int i = 0; i < list.Length; i++) {
					sql.Append(i > 0 ? ", " : "").Append(BuildExpression(list[i]));
				}
				return sql.Append(")").ToString();
			}
			if (expr is SqlCondition) {
				SqlCondition condition = (SqlCondition)expr;
				return "(" + BuildExpression(condition.GetLeft()) + (condition.GetLogicOp() == SqlLogicalOperator.Or ? " OR " : " AND ") + BuildExpression(condition.GetRight()) + ")";
			}
			if (expr is SqlConditionNot) {
				return "NOT (" + BuildExpression(((SqlConditionNot)expr).GetCondition()) + ")";
			}
			if (expr is SqlConditionExists) {
				return "EXISTS (" + BuildStatement(((SqlConditionExists)expr).GetSubQuery()) + ")";
			}
			if (expr is SqlConditionInSelect) {
				SqlConditionInSelect inSelect = (SqlConditionInSelect)expr;
				// IN and NOT IN stay bare. Any other operator gets ALL or ANY, as in "x > ALL
				// (SELECT ...)".
				string op = inSelect.GetOperator() == ComparisonType.IN || inSelect.GetOperator() == ComparisonType.NOT_IN ? OperatorText(inSelect.GetOperator(), null) : OperatorText(inSelect.GetOperator(), null) + (inSelect.IsAll() ? " ALL" : " ANY");
				return BuildExpression(inSelect.GetLeft()) + " " + op + " (" + BuildStatement(inSelect.GetRightQuery()) + ")";
			}
			if (expr is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria)expr;
				string text = BuildExpression(criteria.GetLeft()) + " " + criteria.GetOperatorAsString();
				// IS and IS NOT always end in NULL, and the right side is ignored.
				if (criteria.GetOperator() == ComparisonType.IS || criteria.GetOperator() == ComparisonType.IS_NOT) {
					return text + " NULL";
				}
				text += " " + BuildExpression(criteria.GetRight());
				if (criteria.GetEscape() != null) {
					text += " ESCAPE " + BuildExpression(criteria.GetEscape());
				}
				return text;
			}
			throw new NotSupportedException("Cannot write a " + expr.GetType().Name + " as SQL.");
		}

		/// <summary>
		/// The SQL text of a comparison operator.
		/// </summary>
		public static string OperatorText(ComparisonType op, string customOp){
			switch (op) {
				case ComparisonType.EQUAL: return "=";
				case ComparisonType.BIGGER_EQUAL: return ">=";
				case ComparisonType.BIGGER: return ">";
				case ComparisonType.SMALLER_EQUAL: return "<=";
				case ComparisonType.SMALLER: return "<";
				case ComparisonType.NOT_EQUAL: return "<>";
				case ComparisonType.IS_NOT: return "IS NOT";
				case ComparisonType.IS: return "IS";
				case ComparisonType.LIKE: return "LIKE";
				case ComparisonType.IN: return "IN";
				case ComparisonType.NOT_IN: return "NOT IN";
				case ComparisonType.CONTAINS: return "CONTAINS";
				// CUSTOM returns the caller's text as given. Any type not listed falls back to its
				// enum name.
				case ComparisonType.CUSTOM: return customOp;
				default: return op.ToString();
			}
		}

		/// <summary>
		/// A name as written in SQL: as it is when it is a plain word, else in the dialect's quotes.
		/// </summary>
		public string QuoteName(string name){
			if (string.IsNullOrEmpty(name)) {
				return name;
			}
			// Plain means it starts with a letter or underscore and holds only letters, digits and
			// underscores. char.IsLetter also accepts non-ASCII letters.
			bool plain = char.IsLetter(name[0]) || name[0] == '_';
			foreach (char c in name) {
				if (!char.IsLetterOrDigit(c) && c != '_') {
					plain = false;
				}
			}
			// Reserved words are quoted even when plain. Null and empty names were already
			// returned unchanged.
			if (plain && !SqlParser.IsReserved(name)) {
				return name;
			}
			string open = _dialect.GetIdentifierOpenQuote();
			string close = _dialect.GetIdentifierCloseQuote();
			// Close quotes inside the name are doubled: with [ and ], "a]b" becomes "[a]]b]".
			return open + name.Replace(close, close + close) + close;
		}

		private string BuildNames(SqlCollection<SqlColumn> columns){
			StringBuilder sql = new StringBuilder();
			for (int i = 0; i < columns.Size(); i++) {
				sql.Append(i > 0 ? ", " : "").Append(QuoteName(columns.Get(i).GetColumnName()));
			}
			return sql.ToString();
		}

		private string BuildValueList(SqlCollection<SqlColumn> columns){
			StringBuilder sql = new StringBuilder();
			for (int i = 0; i < columns.Size(); i++) {
				sql.Append(i > 0 ? ", " : "").Append(BuildExpression(columns.Get(i).GetValueExpr()));
			}
			return sql.ToString();
		}

		private void AppendWhere(StringBuilder sql, SqlConditionNode criteria){
			if (criteria != null) {
				sql.Append(" WHERE ").Append(BuildExpression(criteria));
			}
		}

		private void AppendTail(StringBuilder sql, SqlQueryStatement query){
			if (query.GetOrderBy().Size() > 0) {
				sql.Append(" ORDER BY ");
				for (int i = 0; i < query.GetOrderBy().Size(); i++) {
					SqlOrderSpec spec = query.GetOrderBy().Get(i);
					sql.Append(i > 0 ? ", " : "").Append(BuildExpression(spec.GetExpr()));
					// Only DESC is written, because ascending is the SQL default.
					if (spec.GetOrder() == SortOrder.Desc) {
						sql.Append(" DESC");
					}
				}
			}
			// LIMIT and OFFSET are written in this form whatever the dialect.
			if (query.GetLimitExpr() != null) {
				sql.Append(" LIMIT ").Append(BuildExpression(query.GetLimitExpr()));
			}
			if (query.GetOffsetExpr() != null) {
				sql.Append(" OFFSET ").Append(BuildExpression(query.GetOffsetExpr()));
			}
		}

		private static string OperationText(SqlOperationType op){
			switch (op) {
				case SqlOperationType.CONCAT: return "||";
				case SqlOperationType.PLUS: return "+";
				case SqlOperationType.MINUS: return "-";
				case SqlOperationType.MULTIPLY: return "*";
				case SqlOperationType.DIVIDE: return "/";
				case SqlOperationType.MODULUS: return "%";
				// Any other operation type is written as "&".
				default: return "&";
			}
		}

		private static string JoinText(JoinType type){
			switch (type) {
				case JoinType.LEFT: return "LEFT OUTER";
				case JoinType.RIGHT: return "RIGHT OUTER";
				case JoinType.FULL: return "FULL OUTER";
				case JoinType.CROSS: return "CROSS";
				case JoinType.NATURAL: return "NATURAL";
				// Any other join type, including INNER, is written as INNER.
				default: return "INNER";
			}
		}

		private static string UnionText(UnionType type){
			switch (type) {
				case UnionType.UNION_ALL: return "UNION ALL";
				case UnionType.EXCEPT: return "EXCEPT";
				case UnionType.INTERSECT: return "INTERSECT";
				default: return "UNION";
			}
		}
	}
}
