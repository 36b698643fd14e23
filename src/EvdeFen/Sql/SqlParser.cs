using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// A parsed statement with its text. Parse reads SELECT (joins, sub-queries, GROUP BY, HAVING,
	/// ORDER BY, LIMIT/OFFSET, UNION), INSERT, UPDATE, DELETE, CREATE TABLE, DROP TABLE and
	/// procedure calls (EXEC, CALL); a statement it cannot read raises ParseException.
	/// </summary>
	public class SqlParser : ISqlCloneable{
		private static readonly List<Dialect> DialectProcessors = new List<Dialect>();

		private static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase){
			"SELECT", "FROM", "WHERE", "GROUP", "BY", "HAVING", "ORDER", "LIMIT", "OFFSET", "UNION", "EXCEPT", "INTERSECT",
			"JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "NATURAL", "ON", "AS", "AND", "OR", "NOT", "IN",
			"IS", "LIKE", "BETWEEN", "EXISTS", "INTO", "VALUES", "SET", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP",
			"TABLE", "DISTINCT", "ALL", "ANY", "SOME", "CASE", "WHEN", "THEN", "ELSE", "END", "ASC", "DESC", "FETCH",
			"ESCAPE", "WITH", "USING", "APPLY", "PIVOT", "UNPIVOT", "TOP", "NULL", "TRUE", "FALSE"
		};

		private readonly string _original;
		private readonly SqlStatement _statement;
		private readonly StatementType _statementType;
		private string _verb;

		public SqlParser(SqlStatement statement) : this(null, statement, TypeOf(statement)){
		}

		public SqlParser(string original, SqlStatement statement, StatementType statementType){
			_original = original;
			_statement = statement;
			_statementType = statementType;
		}

		/// <summary>
		/// Parses sql with the registered dialect processors.
		/// </summary>
		public static SqlParser Parse(string sql){
			return Parse(sql, null);
		}

		public static SqlParser Parse(string sql, Dialect dialect){
			if (sql == null || sql.Trim().Length == 0) {
				throw new ParseException("SqlParser", "The statement is empty.");
			}
			List<Dialect> dialects;
			lock (DialectProcessors) {
				dialects = new List<Dialect>(DialectProcessors);
			}
			if (dialect != null) {
				dialects.Insert(0, dialect);
			}
			SqlStatementReader reader = new SqlStatementReader(sql, dialect, dialects);
			SqlStatement statement = reader.ReadStatement();
			SqlParser parser = new SqlParser(sql, statement, TypeOf(statement));
			parser._verb = reader.Verb;
			return parser;
		}

		/// <summary>
		/// Adds a dialect whose ReadTerm every later Parse tries before its own.
		/// </summary>
		public static void RegisterDialectProcessor(Dialect dialect){
			lock (DialectProcessors) {
				foreach (Dialect registered in DialectProcessors) {
					if (registered.GetType() == dialect.GetType()) {
						return;
					}
				}
				DialectProcessors.Add(dialect);
			}
		}

		/// <summary>
		/// Whether word is a keyword that cannot stand as a bare alias or name.
		/// </summary>
		public static bool IsReserved(string word){
			return Reserved.Contains(word);
		}

		/// <summary>
		/// The text the statement was parsed from, or the statement written as SQL.
		/// </summary>
		public string GetOriginal(){
			return _original ?? (_statement == null ? null : _statement.ToString());
		}

		public SqlStatement GetStatement(){ return _statement; }
		public StatementType GetStatementType(){ return _statementType; }
		public SqlQueryStatement GetSelect(){ return _statement as SqlQueryStatement; }
		public SqlInsertStatement GetInsert(){ return _verb == "UPSERT" ? null : _statement as SqlInsertStatement; }
		public SqlInsertStatement GetUpsert(){ return _verb == "UPSERT" ? _statement as SqlInsertStatement : null; }

		/// <summary>
		/// For GETDELETED FROM table [WHERE ...], the select of the deleted rows; otherwise null.
		/// </summary>
		public SqlSelectStatement GetGetDeleted(){ return _verb == "GETDELETED" ? _statement as SqlSelectStatement : null; }

		public SqlSelectIntoStatement GetSelectInto(){ return _statement as SqlSelectIntoStatement; }
		public SqlReplicateStatement GetReplicate(){ return _statement as SqlReplicateStatement; }
		public SqlResetStatement GetReset(){ return _statement as SqlResetStatement; }
		public SqlUseStatement GetUseStatement(){ return _statement as SqlUseStatement; }
		public SqlUpdateStatement GetUpdate(){ return _statement as SqlUpdateStatement; }
		public SqlDeleteStatement GetDelete(){ return _statement as SqlDeleteStatement; }
		public SqlCreateTableStatement GetCreateTable(){ return _statement as SqlCreateTableStatement; }
		public SqlDropStatement GetDrop(){ return _statement as SqlDropStatement; }
		public SqlCallSPStatement GetCallable(){ return _statement as SqlCallSPStatement; }
		public SqlExecStatement GetExec(){ return _statement as SqlExecStatement; }

		/// <summary>
		/// Runs the normalization steps that option turns on (NormalizationPipeline) on the
		/// statement, in place. A step's error is collected and the next step goes on; no option
		/// runs no step.
		/// </summary>
		public void Normalize(NormalizationOption option, IDataConnection connection){
			Normalize(this, connection, null, option);
		}

		public static void Normalize(SqlParser parser, IDataConnection connection, IDataMetadata metadata, NormalizationOption option){
			if (option != null && parser.GetStatement() != null) {
				new SharePointConnector.NormalizationPipeline(option, metadata, new List<Exception>()).Normalize(parser.GetStatement());
			}
		}

		public bool IsStoredProcedure(){
			return _statement is SqlCallSPStatement;
		}

		/// <summary>
		/// The name the result of the statement goes by: its table's alias, or null.
		/// </summary>
		public string GetAlias(){
			SqlTable table = _statement == null ? null : _statement.GetTable();
			return table == null ? null : table.GetAlias();
		}

		/// <summary>
		/// A parser over a deep copy of the statement.
		/// </summary>
		public object Clone(){
			SqlParser copy = new SqlParser(_original, _statement == null ? null : (SqlStatement)_statement.Clone(), _statementType);
			copy._verb = _verb;
			return copy;
		}

		public override bool Equals(object obj){
			SqlParser other = obj as SqlParser;
			return other != null && string.Equals(GetOriginal(), other.GetOriginal(), StringComparison.Ordinal);
		}

		public override int GetHashCode(){
			string original = GetOriginal();
			return original == null ? 0 : original.GetHashCode();
		}

		public override string ToString(){
			return GetOriginal();
		}

		private static StatementType TypeOf(SqlStatement statement){
			if (statement is SqlQueryStatement) {
				return StatementType.SELECT;
			}
			if (statement is SqlInsertStatement) {
				return StatementType.INSERT;
			}
			if (statement is SqlUpdateStatement) {
				return StatementType.UPDATE;
			}
			if (statement is SqlDeleteStatement) {
				return StatementType.DELETE;
			}
			if (statement is SqlExecStatement) {
				return StatementType.EXEC;
			}
			if (statement is SqlCallSPStatement) {
				return StatementType.CALL;
			}
			if (statement is SqlCreateTableStatement) {
				return StatementType.CREATE;
			}
			if (statement is SqlDropStatement) {
				return StatementType.DROP;
			}
			if (statement is SqlSelectIntoStatement) {
				return StatementType.SELECTINTO;
			}
			return StatementType.OTHER;
		}
	}
}
