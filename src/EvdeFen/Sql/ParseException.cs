using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// A statement the parser cannot read. The code names where it failed.
	/// </summary>
	public class ParseException : Exception{
		private readonly string _code;

		public ParseException(string code, string message) : base(message){
			_code = code;
		}

		public ParseException(string code, string message, Exception inner) : base(message, inner){
			_code = code;
		}

		public string GetCode(){
			return _code;
		}
	}
}
