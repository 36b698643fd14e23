using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// A warning a statement or connection collected while it ran.
	/// </summary>
	public class SQLWarning{
		private readonly string _code;
		private readonly string _message;

		public SQLWarning(string code, string message){
			_code = code;
			_message = message;
		}

		public string GetCode(){ return _code; }
		public string GetMessage(){ return _message; }

		public override string ToString(){
			return _message;
		}
	}
}
