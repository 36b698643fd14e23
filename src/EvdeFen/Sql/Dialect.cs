namespace EvdeFen.Sql{
	/// <summary>
	/// The SQL dialect the parser reads and SqlBuilder writes. ReadTerm lets a dialect read a term
	/// of its own before the parser's default; returning null leaves the term to the parser.
	/// </summary>
	public class Dialect{
		public virtual SqlExpression ReadTerm(SqlTokenizer tokenizer){
			return null;
		}

		/// <summary>
		/// The quotes put around an identifier that needs them.
		/// </summary>
		public virtual string GetIdentifierOpenQuote(){
			return "[";
		}

		public virtual string GetIdentifierCloseQuote(){
			return "]";
		}
	}
}
