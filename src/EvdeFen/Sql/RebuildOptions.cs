using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// How a statement is written back as SQL for a source: the parameter marker, the pattern that
	/// quotes an identifier ({0} is the name), and whether LIMIT and OFFSET are written.
	/// </summary>
	public class RebuildOptions{
		private string _paraNamePattern = "@{0}";
		private string _identifierQuotePattern = "[{0}]";
		private bool _useLimit = true;
		private bool _useOffset = true;

		public void SetParaNamePattern(string pattern){ _paraNamePattern = pattern; }
		public void SetIdentifierQuotePattern(string pattern){ _identifierQuotePattern = pattern; }
		public void SetUseLimit(bool useLimit){ _useLimit = useLimit; }
		public void SetUseOffset(bool useOffset){ _useOffset = useOffset; }
		public string GetParaNamePattern(){ return _paraNamePattern; }
		public string GetIdentifierQuotePattern(){ return _identifierQuotePattern; }
		public bool GetUseLimit(){ return _useLimit; }
		public bool GetUseOffset(){ return _useOffset; }
	}
}
