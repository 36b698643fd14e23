/*
 * Parses parameter text of the form NAME=value or NAME=(KEY=value)(KEY=value) into OracleParameter
 * trees keyed by upper-cased name. The Tokenizer yields =, (, ) and " as single-character tokens
 * and other non-whitespace runs as words. ParseValue peeks at the next token to choose between a
 * quoted string, a nested list and a bare word. Parse resets all state, so Get answers only for
 * the last parsed text. Malformed input throws with the source text and the position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using EvdeFen.Sql;
using CData.Data.CData.Excel;
using CData.Xls.Xls;
using CData.Xls;
namespace rxo220k {
	sealed internal class OracleParameterParser {
		private string source;
		private List<string> keys;
		private Dictionary<string, OracleParameter> parameters;
		public void Parse(string text) {
			source = text;
			keys = new List<string>();
			parameters = new Dictionary<string, OracleParameter>();
			OracleParameterParser.Tokenizer tokenizer = new OracleParameterParser.Tokenizer(text);
			string name;
			// Parsing stops at end of input, when the tokenizer returns an empty token, or when a
			// value is missing. A repeated name replaces the earlier entry in parameters but is
			// added to keys again.
			while ((name = tokenizer.Next()) != null && name.Length > 0) {
				Expect(tokenizer, "=");
				object value = ParseValue(tokenizer);
				if (name == null || name.Length <= 0 || value == null) {
					break;
				}
				OracleParameter parameter = new OracleParameter(name.ToUpper(), value);
				keys.Add(parameter.GetName());
				parameters[parameter.GetName()] = parameter;
			}
		}
		public OracleParameter Get(string name) {
			OracleParameter parameter;
			parameters.TryGetValue(name, out parameter);
			return parameter;
		}
		/// <summary>
		/// Reads one or more parenthesised KEY=value pairs while the next token is '('; for
		/// example, (HOST=h)(PORT=1) gives children HOST and PORT.
		/// </summary>
		private List<object> ParseList(OracleParameterParser.Tokenizer tokenizer) {
			List<object> list = new List<object>();
			string next;
			do {
				Expect(tokenizer, "(");
				string name = tokenizer.Next();
				Expect(tokenizer, "=");
				object value = ParseValue(tokenizer);
				Expect(tokenizer, ")");
				OracleParameter parameter = new OracleParameter(name.ToUpper(), value);
				list.Add(parameter);
				next = tokenizer.Peek();
			} while (next != null && next.Equals("("));
			return list;
		}
		private object ParseValue(OracleParameterParser.Tokenizer tokenizer) {
			string token = tokenizer.Peek();
			if (Util.mU(token)) {
				return null;
			}
			// Because the tokenizer drops whitespace, a quoted value is cut straight from the
			// source text so inner spaces survive.
			if (token.Equals("\"")) {
				StringBuilder quoted = new StringBuilder();
				tokenizer.Next();
				int start = tokenizer.Position();
				while (true) {
					token = tokenizer.Peek();
					if (Util.mU(token)) {
						Expect(tokenizer, "\"");
					}
					if (token.Equals("\"")) {
						tokenizer.Next();
						// Position is just past the closing quote, so subtracting 1 excludes it:
						// for A="x y", the result is x y.
						return source.Substring(start, tokenizer.Position() - 1 - start);
					}
					// The tokenizer skips whitespace, so the value is copied from the input as
					// written.
					tokenizer.Next();
					quoted.Append(token);
				}
			}
			if (token.Equals("(")) {
				return this.ParseList(tokenizer);
			}
			return tokenizer.Next();
		}
		private void Expect(OracleParameterParser.Tokenizer tokenizer, string expected) {
			string token = tokenizer.Next();
			if (token == null || !token.Equals(expected)) {
				Fail(Util.Wy("Expected {0} but found {1} instead at position {2}.", new string[] {expected, token, "" + tokenizer.Position()}));
			}
		}
		private void Fail(string message) {
			throw new System.Exception("Malformed Oracle Parameters: " + this.source + "\r\n " + message);
		}
		sealed internal class Tokenizer {
			private string text;
			private int position;
			private StringBuilder buffer;
			public Tokenizer(string input) {
				text = input;
				position = 0;
				buffer = new StringBuilder();
			}
			/// <summary>
			/// Reads the next token and then restores the position, so the token is not consumed.
			/// </summary>
			public string Peek() {
				int saved = position;
				string token = this.Next();
				position = saved;
				return token;
			}
			/// <summary>
			/// Skips whitespace. A delimiter is returned alone when nothing has been collected;
			/// otherwise it ends the current word and stays unread. Returns null only when already
			/// at the end; trailing whitespace yields an empty string.
			/// </summary>
			public string Next() {
				if (!(position < text.Length)) {
					return null;
				}
				while (position < text.Length) {
					char ch = text[position];
					if (ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t') {
						position++;
						continue;
					}
					if (ch == '=' || ch == '(' || ch == ')' || ch == '"') {
						if (buffer.Length == 0) {
							buffer.Append(ch);
							position++;
						}
						break;
					}
					buffer.Append(ch);
					position++;
				}
				string token = buffer.ToString();
				buffer.Remove(0, buffer.Length);
				return token;
			}
			public int Position() {
				return position;
			}
		}
	}
}
