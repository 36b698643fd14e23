using System;
using System.Text;

namespace EvdeFen.Sql{
	/// <summary>
	/// Splits SQL text into tokens. Whitespace and comments are skipped. Unquoted names may hold
	/// letters, digits, _, $, #, a ! not followed by = and a : followed by a letter or digit
	/// (Sheet1$A1:B5); [..], ".." and `..` are quoted
	/// identifiers; '..' and N'..' strings double a quote to escape it. MarkStart and GetStatementText give
	/// the raw text read since the last mark.
	/// </summary>
	public class SqlTokenizer{
		private static readonly string[] Operators = { "<>", "!=", "<=", ">=", "||", "==", "=", "<", ">", "+", "-", "*", "/", "%", "&", "|", "^", ",", ";", "~" };

		private readonly string _text;
		private int _position;
		private int _mark;
		private SqlToken _lookahead;
		private int _lookaheadEnd;

		public SqlTokenizer(string text){
			_text = text ?? "";
		}

		/// <summary>
		/// The position just after the last token read.
		/// </summary>
		public int CurrentPosition(){
			return _position;
		}

		public void MarkStart(){
			_mark = _position;
		}

		/// <summary>
		/// The raw text from the last mark to the end of the last token read.
		/// </summary>
		public string GetStatementText(){
			return _text.Substring(_mark, _position - _mark);
		}

		/// <summary>
		/// The reading state, to go back to with Restore when a guess fails.
		/// </summary>
		internal int Save(){
			return _position;
		}

		internal void Restore(int state){
			_position = state;
			_lookahead = null;
		}

		public string GetText(){
			return _text;
		}

		/// <summary>
		/// Whether only whitespace and comments are left.
		/// </summary>
		public bool EOF(){
			if (_lookahead != null) {
				return false;
			}
			return SkipBlank(_position) >= _text.Length;
		}

		/// <summary>
		/// The next token without consuming it, or null at the end.
		/// </summary>
		public SqlToken LookaheadToken2(){
			if (_lookahead == null) {
				int end;
				_lookahead = Read(_position, out end);
				_lookaheadEnd = end;
			}
			return _lookahead;
		}

		/// <summary>
		/// Reads the next token, or null at the end.
		/// </summary>
		public SqlToken NextToken(){
			SqlToken token = LookaheadToken2();
			if (token != null) {
				_position = _lookaheadEnd;
			}
			_lookahead = null;
			return token;
		}

		private int SkipBlank(int pos){
			while (pos < _text.Length) {
				char c = _text[pos];
				if (char.IsWhiteSpace(c)) {
					pos++;
				} else if (c == '-' && pos + 1 < _text.Length && _text[pos + 1] == '-') {
					while (pos < _text.Length && _text[pos] != '\n') {
						pos++;
					}
				} else if (c == '/' && pos + 1 < _text.Length && _text[pos + 1] == '*') {
					int close = _text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
					pos = close < 0 ? _text.Length : close + 2;
				} else {
					break;
				}
			}
			return pos;
		}

		private SqlToken Read(int pos, out int end){
			pos = SkipBlank(pos);
			end = pos;
			if (pos >= _text.Length) {
				return null;
			}
			char c = _text[pos];
			int start = pos;
			if (c == '\'' || ((c == 'N' || c == 'n') && pos + 1 < _text.Length && _text[pos + 1] == '\'')) {
				string value = ReadQuoted(c == '\'' ? pos : pos + 1, '\'', out end);
				return new SqlToken(TokenKind.Str, value, start);
			}
			if (c == '"' || c == '`') {
				string value = ReadQuoted(pos, c, out end);
				return new SqlToken(TokenKind.Identifier, value, start);
			}
			if (c == '[') {
				string value = ReadQuoted(pos, ']', out end);
				return new SqlToken(TokenKind.Identifier, value, start);
			}
			if (char.IsDigit(c) || (c == '.' && pos + 1 < _text.Length && char.IsDigit(_text[pos + 1]))) {
				pos = ReadNumber(pos);
				end = pos;
				return new SqlToken(TokenKind.Number, _text.Substring(start, pos - start), start);
			}
			if (c == '?') {
				end = pos + 1;
				return new SqlToken(TokenKind.Parameter, "?", start);
			}
			if ((c == '@' || c == ':') && pos + 1 < _text.Length && IsNameChar(_text[pos + 1])) {
				pos++;
				while (pos < _text.Length && (IsNameChar(_text[pos]) || _text[pos] == '@')) {
					pos++;
				}
				end = pos;
				return new SqlToken(TokenKind.Parameter, _text.Substring(start, pos - start), start);
			}
			if (IsNameChar(c)) {
				while (pos < _text.Length && (IsNameChar(_text[pos]) || (_text[pos] == '!' && (pos + 1 >= _text.Length || _text[pos + 1] != '=')) || (_text[pos] == ':' && pos + 1 < _text.Length && char.IsLetterOrDigit(_text[pos + 1])))) {
					pos++;
				}
				end = pos;
				string word = _text.Substring(start, pos - start);
				if (string.Equals(word, "NULL", StringComparison.OrdinalIgnoreCase)) {
					return new SqlToken(TokenKind.Null, word, start);
				}
				if (string.Equals(word, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(word, "FALSE", StringComparison.OrdinalIgnoreCase)) {
					return new SqlToken(TokenKind.Bool, word, start);
				}
				return new SqlToken(SqlToken.TOKEN_UNQUOTED_NAME, word, start);
			}
			end = pos + 1;
			switch (c) {
				case '(':
					return new SqlToken(TokenKind.Open, "(", start);
				case ')':
					return new SqlToken(TokenKind.Close, ")", start);
				case '.':
					return new SqlToken(TokenKind.Dot, ".", start);
				case '{':
					return new SqlToken(TokenKind.ESCInitiator, "{", start);
				case '}':
					return new SqlToken(TokenKind.ESCTerminator, "}", start);
			}
			foreach (string op in Operators) {
				if (string.CompareOrdinal(_text, pos, op, 0, op.Length) == 0) {
					end = pos + op.Length;
					return new SqlToken(TokenKind.Operator, op, start);
				}
			}
			throw new ParseException("SqlTokenizer", "Unexpected character '" + c + "' at position " + pos + ".");
		}

		private string ReadQuoted(int pos, char close, out int end){
			StringBuilder value = new StringBuilder();
			pos++;
			while (pos < _text.Length) {
				char c = _text[pos];
				if (c == close) {
					if (pos + 1 < _text.Length && _text[pos + 1] == close) {
						value.Append(c);
						pos += 2;
						continue;
					}
					end = pos + 1;
					return value.ToString();
				}
				value.Append(c);
				pos++;
			}
			throw new ParseException("SqlTokenizer", "Unclosed quote " + close + " in the statement.");
		}

		private int ReadNumber(int pos){
			while (pos < _text.Length && char.IsDigit(_text[pos])) {
				pos++;
			}
			if (pos < _text.Length && _text[pos] == '.') {
				pos++;
				while (pos < _text.Length && char.IsDigit(_text[pos])) {
					pos++;
				}
			}
			if (pos + 1 < _text.Length && (_text[pos] == 'e' || _text[pos] == 'E') && (char.IsDigit(_text[pos + 1]) || ((_text[pos + 1] == '-' || _text[pos + 1] == '+') && pos + 2 < _text.Length && char.IsDigit(_text[pos + 2])))) {
				pos += 2;
				while (pos < _text.Length && char.IsDigit(_text[pos])) {
					pos++;
				}
			}
			return pos;
		}

		private static bool IsNameChar(char c){
			return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
		}
	}
}
