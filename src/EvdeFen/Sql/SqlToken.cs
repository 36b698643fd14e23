using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// One token of SQL text: its kind, its text (a quoted identifier or string without its
	/// quotes) and where it starts.
	/// </summary>
	public class SqlToken{
		/// <summary>
		/// The kind of an unquoted name or keyword.
		/// </summary>
		public const TokenKind TOKEN_UNQUOTED_NAME = TokenKind.Keyword;

		public readonly TokenKind Kind;
		public readonly string Value;
		public readonly int Position;

		public SqlToken(TokenKind kind, string value, int position){
			Kind = kind;
			Value = value;
			Position = position;
		}

		/// <summary>
		/// Whether the token is a parameter marker: ?, @name or :name.
		/// </summary>
		public bool IsParameter(){
			return Kind == TokenKind.Parameter;
		}

		/// <summary>
		/// Whether the token is the unquoted word word (ignoring case).
		/// </summary>
		public bool Is(string word){
			return Kind == TOKEN_UNQUOTED_NAME && string.Equals(Value, word, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Whether the token is the operator or punctuation symbol.
		/// </summary>
		public bool IsSymbol(string symbol){
			return (Kind == TokenKind.Operator || Kind == TokenKind.Open || Kind == TokenKind.Close || Kind == TokenKind.Dot) && Value == symbol;
		}

		public override string ToString(){
			return Value;
		}
	}
}
