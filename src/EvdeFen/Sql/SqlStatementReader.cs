using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// The recursive-descent reader behind SqlParser.Parse. It reads from a SqlTokenizer one token
	/// ahead, asks the dialects' ReadTerm for each term first, and collects the parameter markers
	/// in the order they stand.
	/// </summary>
	internal sealed class SqlStatementReader{
		private readonly SqlTokenizer _tokens;
		private readonly Dialect _dialect;
		private readonly List<Dialect> _termReaders;
		private readonly SqlCollection<SqlValueExpression> _parameters = new SqlCollection<SqlValueExpression>();
		/// <summary>
		/// Set by any SELECT ... INTO read while this statement is parsed; ReadStatement applies it
		/// only when the top statement is a plain select.
		/// </summary>
		private SqlTable _into;
		/// <summary>
		/// Null unless a CALL was read; when set, it replaces the collected markers as the
		/// parameter list.
		/// </summary>
		private SqlCollection<SqlValueExpression> _arguments;
		private string _intoDatabase;

		/// <summary>
		/// The verb of a statement read into another statement's class: UPSERT (an insert) or
		/// GETDELETED (a select of the deleted rows); null otherwise.
		/// </summary>
		internal string Verb;

		internal SqlStatementReader(string sql, Dialect dialect, List<Dialect> termReaders){
			_tokens = new SqlTokenizer(sql);
			_dialect = dialect;
			_termReaders = termReaders;
		}

		internal SqlStatement ReadStatement(){
			SqlStatement statement;
			SqlCollection<SqlCommonTableExpression> with = null;
			if (PeekWord("WITH")) {
				with = ReadWith();
			}
			SqlToken token = Peek();
			if (token == null) {
				throw Error("a statement");
			}
			// ODBC form {CALL p(...)}: the call is read as usual and the closing brace must
			// follow.
			if (token.Kind == TokenKind.ESCInitiator) {
				Next();
				statement = ReadCall();
				Expect(TokenKind.ESCTerminator, "}");
			} else if (token.Is("SELECT") || token.Kind == TokenKind.Open) {
				statement = ReadQuery();
			} else if (token.Is("INSERT")) {
				statement = ReadInsert();
			} else if (token.Is("UPDATE")) {
				statement = ReadUpdate();
			} else if (token.Is("DELETE")) {
				statement = ReadDelete();
			} else if (token.Is("CREATE")) {
				statement = ReadCreate();
			} else if (token.Is("DROP")) {
				statement = ReadDrop();
			} else if (token.Is("EXEC") || token.Is("EXECUTE")) {
				statement = ReadExec();
			} else if (token.Is("CALL")) {
				statement = ReadCall();
			} else if (token.Is("UPSERT")) {
				// ReadInsert skips the leading verb without checking it, so UPSERT reads exactly
				// like INSERT; Verb tells them apart.
				Verb = "UPSERT";
				statement = ReadInsert();
			} else if (token.Is("GETDELETED")) {
				Next();
				Verb = "GETDELETED";
				ExpectWord("FROM");
				SqlSelectStatement select = new SqlSelectStatement(_dialect);
				SqlCollection<SqlColumn> all = new SqlCollection<SqlColumn>();
				all.Add(new SqlWildcardColumn());
				select.SetColumns(all);
				// Only a single table is read here, so GETDELETED takes no joins.
				select.SetTable(ReadTablePrimary());
				if (AcceptWord("WHERE")) {
					select.SetCriteria(ReadCondition());
				}
				statement = select;
			} else if (token.Is("REPLICATE")) {
				statement = ReadReplicate();
			} else if (token.Is("USE")) {
				Next();
				statement = new SqlUseStatement(ReadName());
			} else if (token.Is("RESET")) {
				Next();
				bool connection = AcceptWord("CONNECTION");
				List<string> words = new List<string>();
				// Only unquoted names are taken, uppercased and joined by one space, e.g. "reset
				// connection schema cache" gives option "SCHEMA CACHE" with connection true.
				while (Peek() != null && Peek().Kind == SqlToken.TOKEN_UNQUOTED_NAME) {
					words.Add(Next().Value.ToUpperInvariant());
				}
				statement = new SqlResetStatement(string.Join(" ", words.ToArray()), connection);
			} else {
				throw Error("SELECT, INSERT, UPDATE, DELETE, CREATE, DROP, EXEC or CALL");
			}
			if (_into != null && statement is SqlSelectStatement) {
				statement = new SqlSelectIntoStatement((SqlSelectStatement)statement, _into, _intoDatabase);
			}
			// Any number of trailing semicolons is dropped; any other leftover token is an error.
			while (PeekSymbol(";")) {
				Next();
			}
			if (!_tokens.EOF()) {
				throw Error("the end of the statement");
			}
			// WITH is attached only after the end checks, so a failed parse never builds a
			// statement with it.
			if (with != null) {
				statement.SetWithClause(with);
			}
			statement.SetParameterList(_arguments ?? _parameters);
			return statement;
		}

		private SqlCollection<SqlCommonTableExpression> ReadWith(){
			ExpectWord("WITH");
			SqlCollection<SqlCommonTableExpression> with = new SqlCollection<SqlCommonTableExpression>();
			do {
				string name = ReadName();
				ExpectWord("AS");
				Expect(TokenKind.Open, "(");
				SqlQueryStatement query = ReadQuery();
				Expect(TokenKind.Close, ")");
				with.Add(new SqlCommonTableExpression(name, query));
			} while (AcceptSymbol(","));
			return with;
		}

		// ---- SELECT ----

		private SqlQueryStatement ReadQuery(){
			SqlQueryStatement query = ReadQueryTerm();
			// All set operators share one precedence and group leftwards: a UNION b EXCEPT c is (a
			// UNION b) EXCEPT c.
			while (PeekWord("UNION") || PeekWord("EXCEPT") || PeekWord("INTERSECT")) {
				string word = Next().Value.ToUpperInvariant();
				UnionType type = word == "EXCEPT" ? UnionType.EXCEPT : word == "INTERSECT" ? UnionType.INTERSECT : UnionType.UNION;
				// ALL is taken only after UNION; DISTINCT is accepted and dropped because the
				// operator without ALL already means it.
				if (type == UnionType.UNION && AcceptWord("ALL")) {
					type = UnionType.UNION_ALL;
				} else {
					AcceptWord("DISTINCT");
				}
				SqlQueryStatement right = ReadQueryTerm();
				query = new SqlSelectUnionStatement(query, type, right, _dialect);
			}
			// ORDER BY, LIMIT, OFFSET and FETCH after the last term apply to the whole set result.
			ReadTail(query);
			return query;
		}

		private SqlQueryStatement ReadQueryTerm(){
			// A parenthesised term goes back through ReadQuery, so it may carry its own ORDER BY
			// and LIMIT.
			if (Peek() != null && Peek().Kind == TokenKind.Open) {
				Next();
				SqlQueryStatement inner = ReadQuery();
				Expect(TokenKind.Close, ")");
				return inner;
			}
			return ReadSelect();
		}

		private SqlSelectStatement ReadSelect(){
			ExpectWord("SELECT");
			SqlSelectStatement select = new SqlSelectStatement(_dialect);
			if (AcceptWord("DISTINCT")) {
				select.SetDistinct(true);
			} else {
				AcceptWord("ALL");
			}
			if (AcceptWord("TOP")) {
				// TOP takes only a number or a parameter marker, so TOP (5) is rejected.
				select.SetLimitExpr(ReadLimitValue());
			}
			select.SetColumns(ReadSelectList());
			if (AcceptWord("INTO")) {
				List<string> parts = ReadQualifiedName();
				// The last part is the table and, when qualified, the first part is the database;
				// for db.s.t the middle part s is dropped.
				_into = new SqlTable(parts[parts.Count - 1]);
				_intoDatabase = parts.Count > 1 ? parts[0] : null;
			}
			if (AcceptWord("FROM")) {
				select.SetTable(ReadTableReference());
			}
			if (AcceptWord("WHERE")) {
				select.SetCriteria(ReadCondition());
			}
			if (PeekWord("GROUP")) {
				Next();
				ExpectWord("BY");
				SqlCollection<SqlExpression> groupBy = new SqlCollection<SqlExpression>();
				do {
					groupBy.Add(ReadExpression());
				} while (AcceptSymbol(","));
				select.SetGroupBy(groupBy);
			}
			if (AcceptWord("HAVING")) {
				select.SetHavingClause(ReadCondition());
			}
			return select;
		}

		private void ReadTail(SqlQueryStatement query){
			if (PeekWord("ORDER")) {
				Next();
				ExpectWord("BY");
				SqlCollection<SqlOrderSpec> orderBy = new SqlCollection<SqlOrderSpec>();
				do {
					SqlExpression expr = ReadExpression();
					SortOrder order = SortOrder.Asc;
					if (AcceptWord("DESC")) {
						order = SortOrder.Desc;
					} else {
						AcceptWord("ASC");
					}
					// NULLS FIRST and NULLS LAST are accepted but not recorded.
					if (AcceptWord("NULLS")) {
						if (!AcceptWord("FIRST")) {
							ExpectWord("LAST");
						}
					}
					orderBy.Add(new SqlOrderSpec(expr, order));
				} while (AcceptSymbol(","));
				query.SetOrderBy(orderBy);
			}
			if (AcceptWord("LIMIT")) {
				SqlValueExpression first = ReadLimitValue();
				if (AcceptSymbol(",")) {
					// MySQL form LIMIT offset, count: LIMIT 10, 20 skips 10 rows and takes 20.
					query.SetOffsetExpr(first);
					query.SetLimitExpr(ReadLimitValue());
				} else {
					query.SetLimitExpr(first);
				}
			}
			// OFFSET and FETCH run after LIMIT, so when several appear the later clause overwrites
			// the earlier value.
			if (AcceptWord("OFFSET")) {
				query.SetOffsetExpr(ReadLimitValue());
				if (!AcceptWord("ROWS")) {
					AcceptWord("ROW");
				}
			}
			if (AcceptWord("FETCH")) {
				if (!AcceptWord("FIRST")) {
					ExpectWord("NEXT");
				}
				query.SetLimitExpr(ReadLimitValue());
				if (!AcceptWord("ROWS")) {
					ExpectWord("ROW");
				}
				ExpectWord("ONLY");
			}
		}

		private SqlValueExpression ReadLimitValue(){
			SqlToken token = Next();
			if (token == null) {
				throw Error("a number");
			}
			if (token.Kind == TokenKind.Number) {
				return new SqlValueExpression(SqlValueType.NUMBER, token.Value);
			}
			if (token.Kind == TokenKind.Parameter) {
				// A marker read here is recorded like any other, in reading order.
				return NewParameter(token.Value);
			}
			throw Error("a number", token);
		}

		private SqlCollection<SqlColumn> ReadSelectList(){
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			do {
				if (AcceptSymbol("*")) {
					columns.Add(new SqlWildcardColumn());
					continue;
				}
				// First try the name.* form; if that fails, rewind so the same item is read as an
				// expression, e.g. t.col.
				int start = _tokens.Save();
				SqlTable qualifier = TryReadWildcardQualifier();
				if (qualifier != null) {
					columns.Add(new SqlWildcardColumn(qualifier));
					continue;
				}
				_tokens.Restore(start);
				SqlExpression expr = ReadExpression();
				string alias = ReadAlias();
				columns.Add(ToColumn(expr, alias));
			} while (AcceptSymbol(","));
			return columns;
		}

		/// <summary>
		/// Reads name[.name].* and gives the table it qualifies, or null when the item is not that.
		/// </summary>
		private SqlTable TryReadWildcardQualifier(){
			List<string> parts = new List<string>();
			while (Peek() != null && IsNameToken(Peek())) {
				parts.Add(Next().Value);
				// A name not followed by a dot cannot start name.*, so it is left for
				// ReadExpression.
				if (!AcceptDot()) {
					return null;
				}
				if (AcceptSymbol("*")) {
					return TableOf(parts);
				}
			}
			return null;
		}

		private static SqlColumn ToColumn(SqlExpression expr, string alias){
			if (expr is SqlGeneralColumn) {
				SqlGeneralColumn column = (SqlGeneralColumn)expr;
				// An alias builds a new column instead of changing the one that was read.
				return alias == null ? column : new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), alias);
			}
			if (expr is SqlFormulaColumn) {
				SqlFormulaColumn formula = (SqlFormulaColumn)expr;
				return alias == null ? formula : new SqlFormulaColumn(formula.GetColumnName(), alias, formula.GetParameters(), true, formula.GetOverClause());
			}
			if (expr is SqlValueExpression) {
				return new SqlConstantColumn(alias, (SqlValueExpression)expr);
			}
			if (expr is SqlOperationExpression) {
				return new SqlOperationColumn(alias, (SqlOperationExpression)expr);
			}
			if (expr is SqlSubQueryExpression) {
				return new SqlSubQueryColumn(alias, (SqlSubQueryExpression)expr);
			}
			if (expr is SqlColumn) {
				return (SqlColumn)expr;
			}
			throw new ParseException("SqlParser", "This expression cannot stand in a select list.");
		}

		private string ReadAlias(){
			if (AcceptWord("AS")) {
				return ReadName();
			}
			SqlToken token = Peek();
			// A bare word is an alias only when it is not reserved, so in "FROM t WHERE" the WHERE
			// is not taken as the alias of t.
			if (token != null && (token.Kind == TokenKind.Identifier || token.Kind == TokenKind.Str || (token.Kind == SqlToken.TOKEN_UNQUOTED_NAME && !SqlParser.IsReserved(token.Value)))) {
				return Next().Value;
			}
			return null;
		}

		// ---- FROM ----

		private SqlTable ReadTableReference(){
			// Joins form a chain, each on the table read just before it: in a JOIN b JOIN c, a
			// joins b and b joins c; the first table is returned.
			SqlTable first = ReadTablePrimary();
			SqlTable last = first;
			while (true) {
				JoinType type;
				bool outer = false;
				if (AcceptSymbol(",")) {
					type = JoinType.COMMA;
				} else if (AcceptWord("JOIN")) {
					type = JoinType.INNER;
				} else if (AcceptWord("INNER")) {
					ExpectWord("JOIN");
					type = JoinType.INNER;
				} else if (PeekWord("LEFT") || PeekWord("RIGHT") || PeekWord("FULL")) {
					string word = Next().Value.ToUpperInvariant();
					type = word == "LEFT" ? JoinType.LEFT : word == "RIGHT" ? JoinType.RIGHT : JoinType.FULL;
					outer = AcceptWord("OUTER");
					ExpectWord("JOIN");
				} else if (AcceptWord("CROSS")) {
					ExpectWord("JOIN");
					type = JoinType.CROSS;
				} else if (AcceptWord("NATURAL")) {
					ExpectWord("JOIN");
					type = JoinType.NATURAL;
				} else {
					return first;
				}
				SqlTable table = ReadTablePrimary();
				SqlConditionNode condition = null;
				// INNER, LEFT, RIGHT and FULL need ON; comma, CROSS and NATURAL take none.
				if (type != JoinType.COMMA && type != JoinType.CROSS && type != JoinType.NATURAL) {
					ExpectWord("ON");
					condition = ReadCondition();
				}
				last.SetJoin(new SqlJoin(type, table, condition, false, outer));
				last = table;
			}
		}

		private SqlTable ReadTablePrimary(){
			SqlToken token = Peek();
			if (token == null) {
				throw Error("a table");
			}
			if (token.Kind == TokenKind.Open) {
				Next();
				// After "(" this decides between a derived table and a nested join;
				// IsQueryInParentheses looks through extra brackets such as ((SELECT ...)).
				if (PeekWord("SELECT") || PeekWord("WITH") || (Peek() != null && Peek().Kind == TokenKind.Open && IsQueryInParentheses())) {
					SqlQueryStatement query = ReadQuery();
					Expect(TokenKind.Close, ")");
					return new SqlTable(query, ReadAlias());
				}
				SqlTable nested = ReadTableReference();
				Expect(TokenKind.Close, ")");
				return new SqlTable(ReadAlias(), nested);
			}
			List<string> parts = ReadQualifiedName();
			// A name followed by "(" is a table-valued function; here schema and catalog take one
			// part each, unlike TableOf.
			if (Peek() != null && Peek().Kind == TokenKind.Open) {
				Next();
				SqlCollection<SqlExpression> values = new SqlCollection<SqlExpression>();
				if (!AcceptClose()) {
					do {
						values.Add(ReadExpression());
					} while (AcceptSymbol(","));
					Expect(TokenKind.Close, ")");
				}
				string name = parts[parts.Count - 1];
				string schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
				string catalog = parts.Count > 2 ? parts[parts.Count - 3] : null;
				return new SqlTable(catalog, schema, name, ReadAlias(), null, null, null, new SqlTableValueFunction(name, values), null, null);
			}
			SqlTable table = TableOf(parts);
			return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), ReadAlias());
		}

		private bool IsQueryInParentheses(){
			// Pure look-ahead: the finally block always rewinds, whatever is found.
			int start = _tokens.Save();
			try {
				while (Peek() != null && Peek().Kind == TokenKind.Open) {
					Next();
				}
				return PeekWord("SELECT");
			} finally {
				_tokens.Restore(start);
			}
		}

		private static SqlTable TableOf(List<string> parts){
			string name = parts[parts.Count - 1];
			string schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
			// Every leading part goes into the catalog, e.g. a.b.c.d gives catalog "a.b", schema c
			// and name d.
			string catalog = parts.Count > 2 ? string.Join(".", parts.GetRange(0, parts.Count - 2).ToArray()) : null;
			return new SqlTable(catalog, schema, name);
		}

		// ---- conditions ----

		private SqlConditionNode ReadCondition(){
			// OR binds loosest, then AND, then NOT: a OR b AND c reads as a OR (b AND c).
			SqlConditionNode left = ReadAndCondition();
			while (AcceptWord("OR")) {
				left = new SqlCondition(left, SqlLogicalOperator.Or, ReadAndCondition());
			}
			return left;
		}

		private SqlConditionNode ReadAndCondition(){
			SqlConditionNode left = ReadNotCondition();
			while (AcceptWord("AND")) {
				left = new SqlCondition(left, SqlLogicalOperator.And, ReadNotCondition());
			}
			return left;
		}

		private SqlConditionNode ReadNotCondition(){
			if (AcceptWord("NOT")) {
				return new SqlConditionNot(ReadNotCondition());
			}
			return ReadPredicate();
		}

		private SqlConditionNode ReadPredicate(){
			if (AcceptWord("EXISTS")) {
				Expect(TokenKind.Open, "(");
				SqlQueryStatement query = ReadQuery();
				Expect(TokenKind.Close, ")");
				return new SqlConditionExists(query);
			}
			// "(" may open a condition or an expression such as "(a + b) > 3"; the condition is
			// tried first and discarded when a comparison follows the ")".
			if (Peek() != null && Peek().Kind == TokenKind.Open && !IsQueryInParentheses()) {
				int start = _tokens.Save();
				// Markers read during a rejected attempt are removed after the rewind, so each
				// marker is listed once when the text is read again.
				int parameterCount = _parameters.Size();
				try {
					Next();
					SqlConditionNode inner = ReadCondition();
					Expect(TokenKind.Close, ")");
					if (!IsComparisonAhead()) {
						return inner;
					}
				} catch (ParseException) {
				}
				_tokens.Restore(start);
				while (_parameters.Size() > parameterCount) {
					_parameters.RemoveAt(_parameters.Size() - 1);
				}
			}
			SqlExpression left = ReadExpression();
			// NOT after the left side applies only to LIKE, IN and BETWEEN; anything else after it
			// is an error.
			bool not = AcceptWord("NOT");
			if (AcceptWord("LIKE")) {
				SqlExpression pattern = ReadExpression();
				SqlExpression escape = AcceptWord("ESCAPE") ? ReadExpression() : null;
				SqlConditionNode like = new SqlCriteria(left, ComparisonType.LIKE, null, pattern, escape);
				return not ? new SqlConditionNot(like) : like;
			}
			if (AcceptWord("IN")) {
				Expect(TokenKind.Open, "(");
				if (PeekWord("SELECT") || PeekWord("WITH")) {
					SqlQueryStatement query = ReadQuery();
					Expect(TokenKind.Close, ")");
					return new SqlConditionInSelect(left, query, false, not ? ComparisonType.NOT_IN : ComparisonType.IN);
				}
				List<SqlExpression> items = new List<SqlExpression>();
				// The list is read at least once, so IN () is rejected.
				do {
					items.Add(ReadExpression());
				} while (AcceptSymbol(","));
				Expect(TokenKind.Close, ")");
				return new SqlCriteria(left, not ? ComparisonType.NOT_IN : ComparisonType.IN, new SqlExpressionList(items.ToArray()));
			}
			if (AcceptWord("BETWEEN")) {
				SqlExpression low = ReadExpression();
				ExpectWord("AND");
				SqlExpression high = ReadExpression();
				// BETWEEN becomes left >= low AND left <= high; the second left is a clone so the
				// two criteria share no node.
				SqlConditionNode between = new SqlCondition(new SqlCriteria(left, ComparisonType.BIGGER_EQUAL, low), SqlLogicalOperator.And, new SqlCriteria((SqlExpression)left.Clone(), ComparisonType.SMALLER_EQUAL, high));
				return not ? new SqlConditionNot(between) : between;
			}
			if (not) {
				throw Error("LIKE, IN or BETWEEN after NOT");
			}
			if (AcceptWord("IS")) {
				bool isNot = AcceptWord("NOT");
				// IS only accepts [NOT] NULL; IS TRUE is rejected.
				Expect(TokenKind.Null, "NULL");
				return new SqlCriteria(left, isNot ? ComparisonType.IS_NOT : ComparisonType.IS, new SqlValueExpression(SqlValue.GetNullValueInstance()));
			}
			SqlToken token = Peek();
			ComparisonType op = token == null || token.Kind != TokenKind.Operator ? ComparisonType.NONE : ComparisonOf(token.Value);
			if (op == ComparisonType.NONE) {
				throw Error("a comparison operator");
			}
			Next();
			if (PeekWord("ANY") || PeekWord("SOME") || PeekWord("ALL")) {
				// SOME is read as ANY; only ALL sets the flag.
				bool all = Next().Is("ALL");
				Expect(TokenKind.Open, "(");
				SqlQueryStatement query = ReadQuery();
				Expect(TokenKind.Close, ")");
				return new SqlConditionInSelect(left, query, all, op);
			}
			return new SqlCriteria(left, op, ReadExpression());
		}

		private bool IsComparisonAhead(){
			SqlToken token = Peek();
			if (token == null) {
				return false;
			}
			if (token.Kind == TokenKind.Operator) {
				// Arithmetic counts too, because in "(a) + 1 = 2" the brackets held only part of
				// an expression.
				return ComparisonOf(token.Value) != ComparisonType.NONE || token.Value == "+" || token.Value == "-" || token.Value == "*" || token.Value == "/" || token.Value == "||" || token.Value == "%";
			}
			return token.Is("LIKE") || token.Is("IN") || token.Is("IS") || token.Is("BETWEEN") || token.Is("NOT");
		}

		private static ComparisonType ComparisonOf(string op){
			switch (op) {
				case "=": case "==": return ComparisonType.EQUAL;
				case "<>": case "!=": return ComparisonType.NOT_EQUAL;
				case ">": return ComparisonType.BIGGER;
				case ">=": return ComparisonType.BIGGER_EQUAL;
				case "<": return ComparisonType.SMALLER;
				case "<=": return ComparisonType.SMALLER_EQUAL;
				default: return ComparisonType.NONE;
			}
		}

		// ---- expressions ----

		private SqlExpression ReadExpression(){
			// Additive level: +, -, || and & share one precedence and group leftwards: a - b + c
			// is (a - b) + c.
			SqlExpression left = ReadTerm();
			while (true) {
				SqlToken token = Peek();
				if (token == null || token.Kind != TokenKind.Operator) {
					return left;
				}
				SqlOperationType type;
				if (token.Value == "+") {
					type = SqlOperationType.PLUS;
				} else if (token.Value == "-") {
					type = SqlOperationType.MINUS;
				} else if (token.Value == "||") {
					type = SqlOperationType.CONCAT;
				} else if (token.Value == "&") {
					type = SqlOperationType.BitwiseAND;
				} else {
					return left;
				}
				Next();
				left = new SqlOperationExpression(type, left, ReadTerm());
			}
		}

		private SqlExpression ReadTerm(){
			// *, / and % bind tighter than the additive operators: a + b * c is a + (b * c).
			SqlExpression left = ReadFactor();
			while (true) {
				SqlToken token = Peek();
				if (token == null || token.Kind != TokenKind.Operator) {
					return left;
				}
				SqlOperationType type;
				if (token.Value == "*") {
					type = SqlOperationType.MULTIPLY;
				} else if (token.Value == "/") {
					type = SqlOperationType.DIVIDE;
				} else if (token.Value == "%") {
					type = SqlOperationType.MODULUS;
				} else {
					return left;
				}
				Next();
				left = new SqlOperationExpression(type, left, ReadFactor());
			}
		}

		private SqlExpression ReadFactor(){
			SqlToken token = Peek();
			if (token != null && token.Kind == TokenKind.Operator && (token.Value == "-" || token.Value == "+")) {
				Next();
				SqlToken number = Peek();
				// A sign before a number folds into the literal ("-5"); before anything else,
				// minus becomes 0 - operand and plus is dropped.
				if (number != null && number.Kind == TokenKind.Number) {
					Next();
					return new SqlValueExpression(SqlValueType.NUMBER, token.Value == "-" ? "-" + number.Value : number.Value);
				}
				SqlExpression operand = ReadFactor();
				return token.Value == "-" ? new SqlOperationExpression(SqlOperationType.MINUS, new SqlValueExpression(SqlValueType.NUMBER, "0"), operand) : operand;
			}
			return ReadPrimary();
		}

		private SqlExpression ReadPrimary(){
			// Dialect readers are tried in order, and each failed try is rewound; at the end of
			// input none is asked, so the error below reports the end.
			foreach (Dialect reader in Peek() == null ? new List<Dialect>() : _termReaders) {
				int start = _tokens.Save();
				SqlExpression term = reader.ReadTerm(_tokens);
				if (term != null) {
					return term;
				}
				_tokens.Restore(start);
			}
			SqlToken token = Next();
			if (token == null) {
				throw Error("an expression");
			}
			switch (token.Kind) {
				case TokenKind.Number:
					return new SqlValueExpression(SqlValueType.NUMBER, token.Value);
				case TokenKind.Str:
					return new SqlValueExpression(SqlValueType.STRING, token.Value);
				case TokenKind.Null:
					return new SqlValueExpression(SqlValue.GetNullValueInstance());
				case TokenKind.Bool:
					// Only the word TRUE, in any case, gives true.
					return new SqlValueExpression(SqlValueType.BOOLEAN, (object)string.Equals(token.Value, "TRUE", StringComparison.OrdinalIgnoreCase));
				case TokenKind.Parameter:
					return NewParameter(token.Value);
				case TokenKind.Open:
					if (PeekWord("SELECT") || PeekWord("WITH")) {
						SqlQueryStatement query = ReadQuery();
						Expect(TokenKind.Close, ")");
						return new SqlSubQueryExpression(query);
					}
					SqlExpression inner = ReadExpression();
					Expect(TokenKind.Close, ")");
					return inner;
				case TokenKind.ESCInitiator:
					return ReadEscape();
				case TokenKind.Identifier:
				case TokenKind.Keyword:
					if (token.Kind == TokenKind.Keyword && token.Is("CASE")) {
						return ReadCase();
					}
					if (token.Kind == TokenKind.Keyword && token.Is("CAST") && Peek() != null && Peek().Kind == TokenKind.Open) {
						return ReadCast();
					}
					return ReadNameTerm(token);
			}
			throw Error("an expression", token);
		}

		private SqlExpression ReadNameTerm(SqlToken first){
			List<string> parts = new List<string>();
			parts.Add(first.Value);
			while (AcceptDot()) {
				SqlToken part = Next();
				if (part == null || !IsNameToken(part)) {
					throw Error("a name after '.'", part);
				}
				parts.Add(part.Value);
			}
			// Only a Keyword-kind first token starts a function call; after any other name the "("
			// is left for the caller.
			if (Peek() != null && Peek().Kind == TokenKind.Open && first.Kind == TokenKind.Keyword) {
				Next();
				SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
				bool distinct = false;
				if (!AcceptClose()) {
					// COUNT(*) becomes a wildcard argument; DISTINCT is recorded and ALL dropped,
					// and f() has no arguments.
					if (AcceptSymbol("*")) {
						arguments.Add(new SqlWildcardColumn());
					} else {
						distinct = AcceptWord("DISTINCT");
						if (!distinct) {
							AcceptWord("ALL");
						}
						do {
							arguments.Add(ReadExpression());
						} while (AcceptSymbol(","));
					}
					Expect(TokenKind.Close, ")");
				}
				// Qualified parts stay in the function name, e.g. s.f(x) is named "s.f".
				SqlFormulaColumn formula = new SqlFormulaColumn(string.Join(".", parts.ToArray()), arguments);
				formula.SetDistinct(distinct);
				return formula;
			}
			string column = parts[parts.Count - 1];
			if (parts.Count == 1) {
				return new SqlGeneralColumn(column);
			}
			// t.c gives table t; s.t.c gives schema s, table t.
			return new SqlGeneralColumn(TableOf(parts.GetRange(0, parts.Count - 1)), column);
		}

		/// <summary>
		/// CASE [x] WHEN a THEN b ... [ELSE c] END, read as the function CASE over (x or null,
		/// a, b, ..., c or null).
		/// </summary>
		private SqlExpression ReadCase(){
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			// A searched CASE has null first, so CASE WHEN a = 1 THEN 'x' END gives (null, a = 1,
			// 'x', null); the argument count is always even.
			arguments.Add(PeekWord("WHEN") ? null : ReadExpression());
			bool simple = arguments.Get(0) != null;
			while (AcceptWord("WHEN")) {
				arguments.Add(simple ? ReadExpression() : ReadCondition());
				ExpectWord("THEN");
				arguments.Add(ReadExpression());
			}
			arguments.Add(AcceptWord("ELSE") ? ReadExpression() : null);
			ExpectWord("END");
			return new SqlFormulaColumn("CASE", arguments);
		}

		private SqlExpression ReadCast(){
			Expect(TokenKind.Open, "(");
			SqlExpression value = ReadExpression();
			ExpectWord("AS");
			string type = ReadName();
			if (AcceptOpen()) {
				do {
					type += (type.EndsWith("(") ? "" : "(") + Next().Value;
				} while (AcceptSymbol(","));
				Expect(TokenKind.Close, ")");
			}
			Expect(TokenKind.Close, ")");
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			arguments.Add(value);
			arguments.Add(new SqlValueExpression(SqlValueType.STRING, type));
			return new SqlFormulaColumn("CAST", arguments);
		}

		/// <summary>
		/// ODBC escapes: {fn f(...)}, {d '...'}, {t '...'}, {ts '...'}.
		/// </summary>
		private SqlExpression ReadEscape(){
			SqlToken kind = Next();
			if (kind == null) {
				throw Error("an escape clause");
			}
			SqlExpression result;
			if (kind.Is("fn")) {
				SqlFormulaColumn function = ReadPrimary() as SqlFormulaColumn;
				if (function == null) {
					throw Error("a function after fn");
				}
				// The "fn " prefix keeps {fn UCASE(x)} apart from a plain UCASE(x).
				result = new SqlFormulaColumn("fn " + function.GetColumnName(), function.GetParameters());
			} else if (kind.Is("d") || kind.Is("t") || kind.Is("ts")) {
				SqlToken text = Next();
				if (text == null || text.Kind != TokenKind.Str) {
					throw Error("a date string", text);
				}
				int dataType = kind.Is("d") ? (int)DataType.DATE : kind.Is("t") ? (int)DataType.TIME : (int)DataType.TIMESTAMP;
				result = new SqlValueExpression(new SqlValue(dataType, text.Value, SqlValue.DEFAULTDATETIMEFORMATS));
			} else {
				throw Error("fn, d, t or ts", kind);
			}
			Expect(TokenKind.ESCTerminator, "}");
			return result;
		}

		/// <summary>
		/// Every marker is listed in the order it is read; the backtracking in ReadPredicate trims
		/// this list to keep that order.
		/// </summary>
		private SqlValueExpression NewParameter(string name){
			SqlValueExpression parameter = new SqlValueExpression(name);
			_parameters.Add(parameter);
			return parameter;
		}

		// ---- INSERT, UPDATE, DELETE ----

		private SqlInsertStatement ReadInsert(){
			// Skips INSERT or UPSERT unchecked; INTO is optional.
			Next();
			AcceptWord("INTO");
			SqlInsertStatement insert = new SqlInsertStatement(_dialect);
			insert.SetTable(TableOf(ReadQualifiedName()));
			List<string> names = new List<string>();
			// A "(" that opens a query is the source, as in INSERT INTO t (SELECT ...), not a
			// column list.
			if (Peek() != null && Peek().Kind == TokenKind.Open && !IsQueryInParentheses()) {
				Next();
				do {
					names.Add(ReadName());
				} while (AcceptSymbol(","));
				Expect(TokenKind.Close, ")");
			}
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			if (AcceptWord("VALUES")) {
				SqlCollection<SqlExpression[]> rows = new SqlCollection<SqlExpression[]>();
				do {
					Expect(TokenKind.Open, "(");
					List<SqlExpression> row = new List<SqlExpression>();
					do {
						row.Add(ReadExpression());
					} while (AcceptSymbol(","));
					Expect(TokenKind.Close, ")");
					// With a column list every row must match its length; without one any length
					// passes.
					if (names.Count > 0 && row.Count != names.Count) {
						throw new ParseException("SqlParser", "The INSERT gives " + row.Count + " values for " + names.Count + " columns.");
					}
					rows.Add(row.ToArray());
				} while (AcceptSymbol(","));
				insert.SetValues(rows);
				for (int i = 0; i < names.Count; i++) {
					// The named columns hold the first row's values; the other rows are kept only
					// through SetValues.
					columns.Add(new SqlGeneralColumn(names[i], rows.Get(0)[i]));
				}
			} else {
				insert.SetSelect(ReadQuery());
				foreach (string name in names) {
					columns.Add(new SqlGeneralColumn(name));
				}
			}
			insert.SetColumns(columns);
			return insert;
		}

		private SqlUpdateStatement ReadUpdate(){
			ExpectWord("UPDATE");
			SqlUpdateStatement update = new SqlUpdateStatement(_dialect);
			SqlTable table = TableOf(ReadQualifiedName());
			update.SetTable(new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), PeekWord("SET") ? null : ReadAlias()));
			ExpectWord("SET");
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			do {
				List<string> parts = ReadQualifiedName();
				Expect(TokenKind.Operator, "=");
				// A qualifier on the target is dropped: SET t.c = 1 sets column c.
				columns.Add(new SqlGeneralColumn(parts[parts.Count - 1], ReadExpression()));
			} while (AcceptSymbol(","));
			update.SetColumns(columns);
			if (AcceptWord("FROM")) {
				SqlTable from = ReadTableReference();
				// The joined chain is flattened into the FROM list in order; join conditions stay
				// on the tables.
				for (SqlTable t = from; t != null; t = t.HasJoin() ? t.GetJoin().GetTable() : null) {
					update.GetFromClause().Add(t);
				}
			}
			if (AcceptWord("WHERE")) {
				update.SetCriteria(ReadCondition());
			}
			return update;
		}

		private SqlDeleteStatement ReadDelete(){
			ExpectWord("DELETE");
			AcceptWord("FROM");
			SqlDeleteStatement delete = new SqlDeleteStatement(_dialect);
			SqlTable table = TableOf(ReadQualifiedName());
			delete.SetTable(new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), PeekWord("WHERE") ? null : ReadAlias()));
			if (AcceptWord("WHERE")) {
				delete.SetCriteria(ReadCondition());
			}
			return delete;
		}

		/// <summary>
		/// REPLICATE target [SELECT ...]; without a query, all rows of the target's table.
		/// </summary>
		private SqlReplicateStatement ReadReplicate(){
			ExpectWord("REPLICATE");
			SqlReplicateStatement replicate = new SqlReplicateStatement(_dialect);
			SqlTable target = TableOf(ReadQualifiedName());
			replicate.SetTable(target);
			// Without a following query, the target is copied whole as SELECT * from a fresh table
			// object without its alias.
			if (PeekWord("SELECT") || (Peek() != null && Peek().Kind == TokenKind.Open)) {
				replicate.SetSelect(ReadQuery());
			} else {
				SqlSelectStatement all = new SqlSelectStatement(_dialect);
				SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
				columns.Add(new SqlWildcardColumn());
				all.SetColumns(columns);
				all.SetTable(new SqlTable(target.GetCatalog(), target.GetSchema(), target.GetName()));
				replicate.SetSelect(all);
			}
			return replicate;
		}

		// ---- CREATE, DROP, EXEC, CALL ----

		private SqlCreateTableStatement ReadCreate(){
			ExpectWord("CREATE");
			ExpectWord("TABLE");
			SqlCreateTableStatement create = new SqlCreateTableStatement();
			if (AcceptWord("IF")) {
				ExpectWord("NOT");
				ExpectWord("EXISTS");
				create.SetCreateIfNotExists(true);
			}
			create.SetTable(TableOf(ReadQualifiedName()));
			Expect(TokenKind.Open, "(");
			SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
			List<string> keys = new List<string>();
			do {
				// Table-level keys are applied after the loop because the named columns may be
				// defined later; matching ignores case.
				if (AcceptWord("PRIMARY")) {
					ExpectWord("KEY");
					Expect(TokenKind.Open, "(");
					do {
						keys.Add(ReadName());
					} while (AcceptSymbol(","));
					Expect(TokenKind.Close, ")");
					continue;
				}
				SqlColumnDefinition definition = new SqlColumnDefinition();
				definition.ColumnName = ReadName();
				definition.DataType = ReadName();
				if (AcceptOpen()) {
					// Size and scale are kept as raw token text: DECIMAL(10, 2) gives size "10"
					// and scale "2".
					definition.ColumnSize = Next().Value;
					if (AcceptSymbol(",")) {
						definition.Scale = Next().Value;
					}
					Expect(TokenKind.Close, ")");
				}
				// Column options run until "," or ")"; unknown tokens are skipped, and a DEFAULT
				// expression is read and dropped.
				while (Peek() != null && !PeekSymbol(",") && Peek().Kind != TokenKind.Close) {
					SqlToken word = Next();
					if (word.Is("PRIMARY")) {
						ExpectWord("KEY");
						definition.IsKey = true;
					} else if (word.Is("NOT")) {
						Expect(TokenKind.Null, "NULL");
						definition.IsNullable = false;
					} else if (word.Is("DEFAULT")) {
						ReadExpression();
					}
				}
				definitions.Add(definition);
			} while (AcceptSymbol(","));
			Expect(TokenKind.Close, ")");
			foreach (SqlColumnDefinition definition in definitions) {
				if (keys.Exists(k => string.Equals(k, definition.ColumnName, StringComparison.OrdinalIgnoreCase))) {
					definition.IsKey = true;
				}
			}
			create.SetColumnDefinitions(definitions);
			return create;
		}

		private SqlDropStatement ReadDrop(){
			ExpectWord("DROP");
			ExpectWord("TABLE");
			SqlDropStatement drop = new SqlDropStatement(_dialect);
			if (AcceptWord("IF")) {
				ExpectWord("EXISTS");
				drop.SetDropIfExists(true);
			}
			drop.SetTable(TableOf(ReadQualifiedName()));
			return drop;
		}

		/// <summary>
		/// EXEC name [@p =] value, ... (or p = value): each argument becomes a column named by its
		/// parameter (null when not named) holding the value.
		/// </summary>
		private SqlExecStatement ReadExec(){
			// Skips EXEC or EXECUTE, whichever it was.
			Next();
			SqlExecStatement exec = new SqlExecStatement(_dialect);
			exec.SetTable(TableOf(ReadQualifiedName()));
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			if (Peek() != null && !PeekSymbol(";")) {
				do {
					string name = null;
					SqlToken token = Peek();
					// A bare "?" marker is never a name; for a named marker Substring(1) drops its
					// first character, so @p gives "p".
					if (token != null && ((token.Kind == TokenKind.Parameter && token.Value != "?") || IsNameToken(token))) {
						int start = _tokens.Save();
						Next();
						if (AcceptSymbol("=")) {
							name = token.Kind == TokenKind.Parameter ? token.Value.Substring(1) : token.Value;
						} else {
							// Without "=", the token is the value itself, so reading starts again
							// from it.
							_tokens.Restore(start);
						}
					}
					columns.Add(new SqlGeneralColumn(name, ReadExpression()));
				} while (AcceptSymbol(","));
			}
			exec.SetColumns(columns);
			return exec;
		}

		/// <summary>
		/// CALL name(args): the arguments, literals or parameter markers, are the parameter list.
		/// </summary>
		private SqlCallSPStatement ReadCall(){
			ExpectWord("CALL");
			SqlCallSPStatement call = new SqlCallSPStatement(_dialect);
			call.SetTable(TableOf(ReadQualifiedName()));
			_arguments = new SqlCollection<SqlValueExpression>();
			if (AcceptOpen()) {
				if (!AcceptClose()) {
					do {
						// Only a plain value or a marker is allowed, so CALL p(1 + 2) is rejected.
						SqlValueExpression argument = ReadExpression() as SqlValueExpression;
						if (argument == null) {
							throw Error("a value or parameter as procedure argument");
						}
						_arguments.Add(argument);
					} while (AcceptSymbol(","));
					Expect(TokenKind.Close, ")");
				}
			}
			return call;
		}

		// ---- tokens ----

		private List<string> ReadQualifiedName(){
			List<string> parts = new List<string>();
			parts.Add(ReadName());
			while (AcceptDot()) {
				parts.Add(ReadName());
			}
			return parts;
		}

		private string ReadName(){
			SqlToken token = Next();
			if (token == null || !IsNameToken(token)) {
				throw Error("a name", token);
			}
			return token.Value;
		}

		private static bool IsNameToken(SqlToken token){
			return token.Kind == TokenKind.Identifier || token.Kind == SqlToken.TOKEN_UNQUOTED_NAME;
		}

		private SqlToken Peek(){
			return _tokens.LookaheadToken2();
		}

		private SqlToken Next(){
			return _tokens.NextToken();
		}

		private bool PeekWord(string word){
			SqlToken token = Peek();
			return token != null && token.Is(word);
		}

		private bool PeekSymbol(string symbol){
			SqlToken token = Peek();
			return token != null && token.IsSymbol(symbol);
		}

		private bool AcceptWord(string word){
			if (PeekWord(word)) {
				Next();
				return true;
			}
			return false;
		}

		private bool AcceptSymbol(string symbol){
			if (PeekSymbol(symbol)) {
				Next();
				return true;
			}
			return false;
		}

		private bool AcceptDot(){
			SqlToken token = Peek();
			if (token != null && token.Kind == TokenKind.Dot) {
				Next();
				return true;
			}
			return false;
		}

		private bool AcceptOpen(){
			SqlToken token = Peek();
			if (token != null && token.Kind == TokenKind.Open) {
				Next();
				return true;
			}
			return false;
		}

		private bool AcceptClose(){
			SqlToken token = Peek();
			if (token != null && token.Kind == TokenKind.Close) {
				Next();
				return true;
			}
			return false;
		}

		private void ExpectWord(string word){
			if (!AcceptWord(word)) {
				throw Error(word);
			}
		}

		private void Expect(TokenKind kind, string text){
			SqlToken token = Next();
			// The text is compared only for operators; for other kinds it is used in the message
			// only.
			if (token == null || token.Kind != kind || (kind == TokenKind.Operator && token.Value != text)) {
				throw Error("'" + text + "'", token);
			}
		}

		private ParseException Error(string expected){
			return Error(expected, Peek());
		}

		private ParseException Error(string expected, SqlToken found){
			// E.g. "Expected 'FROM' but found 'x' at position 7."
			string where = found == null ? "the end of the statement" : "'" + found.Value + "' at position " + found.Position;
			return new ParseException("SqlParser", "Expected " + expected + " but found " + where + ".");
		}
	}
}
