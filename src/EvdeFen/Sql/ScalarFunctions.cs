using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EvdeFen.Sql{
	/// <summary>
	/// The scalar functions the engine evaluates itself when the connection's function resolver
	/// does not supply one: text (UPPER, LOWER, LENGTH, SUBSTRING, TRIM, REPLACE, CONCAT, LEFT,
	/// RIGHT, INSTR), null handling (COALESCE, IFNULL, NULLIF), numbers (ABS, ROUND, FLOOR,
	/// CEILING), dates (NOW, YEAR, MONTH, DAY) and CAST. Arguments are values, null for SQL NULL.
	/// </summary>
	internal static class ScalarFunctions{
		/// <summary>
		/// Lists every name Evaluate handles, aliases included. A name added here must also get a
		/// case in Evaluate, or Evaluate throws NotSupportedException for it.
		/// </summary>
		internal static bool Has(string name){
			switch (name) {
				case "UPPER": case "UCASE": case "LOWER": case "LCASE": case "LENGTH": case "LEN": case "CHAR_LENGTH":
				case "SUBSTRING": case "SUBSTR": case "TRIM": case "LTRIM": case "RTRIM": case "REPLACE": case "CONCAT":
				case "LEFT": case "RIGHT": case "INSTR": case "COALESCE": case "IFNULL": case "ISNULL": case "NVL": case "NULLIF":
				case "ABS": case "ROUND": case "FLOOR": case "CEILING": case "CEIL": case "NOW": case "GETDATE":
				case "CURRENT_TIMESTAMP": case "CURRENT_DATE": case "YEAR": case "MONTH": case "DAY": case "CAST": case "CONVERT": case "REPLICATE":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The first switch holds the functions that accept null arguments or take none. Every
		/// function after it returns null as soon as its first argument is null.
		/// </summary>
		internal static object Evaluate(string name, object[] args){
			CultureInfo invariant = CultureInfo.InvariantCulture;
			switch (name) {
				// With no arguments, or only nulls, the result is null rather than an error.
				case "COALESCE": case "IFNULL": case "ISNULL": case "NVL":
					foreach (object arg in args) {
						if (arg != null) {
							return arg;
						}
					}
					return null;
				case "NULLIF":
					Count(name, args, 2);
					// A null first argument returns null. Equality follows SqlValueComparer.Order,
					// not reference or string equality.
					return args[0] != null && SqlValueComparer.Order(args[0], args[1]) == 0 ? null : args[0];
				case "CONCAT":
					StringBuilder text = new StringBuilder();
					foreach (object arg in args) {
						// Null arguments add nothing, so CONCAT('a', NULL, 'b') gives "ab" and not
						// null.
						text.Append(arg == null ? "" : SqlValueComparer.ToText(arg));
					}
					return text.ToString();
				case "NOW": case "GETDATE": case "CURRENT_TIMESTAMP":
					// Local time, read on each call, so two calls in one statement can differ.
					return DateTime.Now;
				case "CURRENT_DATE":
					return DateTime.Today;
			}
			if (args.Length == 0) {
				throw new ArgumentException("The function " + name + " needs an argument.");
			}
			// This runs before any Count check, so REPLACE(NULL) with one argument returns null
			// instead of throwing.
			if (args[0] == null) {
				return null;
			}
			switch (name) {
				case "UPPER": case "UCASE":
					return Text(args[0]).ToUpperInvariant();
				case "LOWER": case "LCASE":
					return Text(args[0]).ToLowerInvariant();
				case "LENGTH": case "LEN": case "CHAR_LENGTH":
					return Text(args[0]).Length;
				case "TRIM":
					return Text(args[0]).Trim();
				case "LTRIM":
					return Text(args[0]).TrimStart();
				case "RTRIM":
					return Text(args[0]).TrimEnd();
				case "REPLICATE":
					// A missing, null or negative count gives "". REPLICATE('ab', 3) gives
					// "ababab".
					return new StringBuilder().Insert(0, Text(args[0]), Math.Max(Int(args, 1, 0), 0)).ToString();
				case "SUBSTRING": case "SUBSTR": {
					string s = Text(args[0]);
					// The start is 1-based and clamped to at least 1. SUBSTRING('hello', 2, 3):
					// start index 1, result "ell".
					int start = Math.Max(Int(args, 1, 1), 1) - 1;
					// A present but null length reads as 0 and gives "". An absent length means
					// the rest of the text.
					int length = args.Length > 2 ? Int(args, 2, 0) : s.Length;
					if (start >= s.Length || length <= 0) {
						return "";
					}
					return s.Substring(start, Math.Min(length, s.Length - start));
				}
				case "LEFT": {
					string s = Text(args[0]);
					// The count is clamped to 0..length, so LEFT('abc', 10) gives "abc".
					return s.Substring(0, Math.Min(Math.Max(Int(args, 1, 0), 0), s.Length));
				}
				case "RIGHT": {
					string s = Text(args[0]);
					// RIGHT('hello', 2): n = 2, the substring starts at index 3, result "lo".
					int n = Math.Min(Math.Max(Int(args, 1, 0), 0), s.Length);
					return s.Substring(s.Length - n);
				}
				case "REPLACE":
					Count(name, args, 3);
					// An empty or null search text returns the input unchanged, because
					// String.Replace throws on an empty search text. A null replacement deletes
					// each match.
					return args[1] == null || Text(args[1]).Length == 0 ? Text(args[0]) : Text(args[0]).Replace(Text(args[1]), args[2] == null ? "" : Text(args[2]));
				case "INSTR":
					Count(name, args, 2);
					// Ordinal and 1-based: not found gives 0, INSTR('abc', 'c') gives 3.
					return args[1] == null ? (object)null : Text(args[0]).IndexOf(Text(args[1]), StringComparison.Ordinal) + 1;
				case "ABS":
					return Math.Abs(Number(args[0]));
				case "ROUND":
					// Rounding works on decimal, and midpoints go away from zero: ROUND(2.5) gives
					// 3, ROUND(-2.5) gives -3. Math.Round accepts only 0 to 28 digits.
					return Math.Round(Number(args[0]), Int(args, 1, 0), MidpointRounding.AwayFromZero);
				case "FLOOR":
					return Math.Floor(Number(args[0]));
				case "CEILING": case "CEIL":
					return Math.Ceiling(Number(args[0]));
				case "YEAR":
					return Date(args[0]).Year;
				case "MONTH":
					return Date(args[0]).Month;
				case "DAY":
					return Date(args[0]).Day;
				case "CAST": case "CONVERT":
					Count(name, args, 2);
					return Cast(args[0], Text(args[1]));
			}
			throw new NotSupportedException("The function " + name + " is not supported.");
		}

		private static object Cast(object value, string type){
			// Only the name before "(" counts. DECIMAL(10,2) converts as DECIMAL with no scale
			// applied, and VARCHAR(20) falls through to text.
			string t = type.ToUpperInvariant();
			int paren = t.IndexOf('(');
			if (paren >= 0) {
				t = t.Substring(0, paren);
			}
			switch (t.Trim()) {
				case "INT": case "INTEGER": case "SMALLINT": case "TINYINT":
					return SqlValueComparer.ConvertTo(value, (int)DataType.INT);
				case "BIGINT": case "LONG":
					return SqlValueComparer.ConvertTo(value, (int)DataType.BIGINT);
				case "FLOAT": case "DOUBLE": case "REAL":
					return SqlValueComparer.ConvertTo(value, (int)DataType.DOUBLE);
				case "DECIMAL": case "NUMERIC": case "MONEY":
					return SqlValueComparer.ConvertTo(value, (int)DataType.DECIMAL);
				case "BIT": case "BOOL": case "BOOLEAN":
					return SqlValueComparer.ConvertTo(value, (int)DataType.BIT);
				case "DATE": case "DATETIME": case "TIMESTAMP": case "TIME":
					return SqlValueComparer.ConvertTo(value, (int)DataType.TIMESTAMP);
				// Any type name not listed converts to text.
				default:
					return SqlValueComparer.ToText(value);
			}
		}

		/// <summary>
		/// This checks only a minimum. Extra arguments pass and are ignored.
		/// </summary>
		private static void Count(string name, object[] args, int needed){
			if (args.Length < needed) {
				throw new ArgumentException("The function " + name + " needs " + needed + " arguments.");
			}
		}

		private static string Text(object value){
			return SqlValueComparer.ToText(value);
		}

		private static int Int(object[] args, int index, int missing){
			// A missing or null argument yields the given default instead of converting.
			return args.Length > index && args[index] != null ? (int)SqlValueComparer.ConvertTo(args[index], (int)DataType.INT) : missing;
		}

		private static decimal Number(object value){
			return (decimal)SqlValueComparer.ConvertTo(value, (int)DataType.DECIMAL);
		}

		private static DateTime Date(object value){
			return (DateTime)SqlValueComparer.ConvertTo(value, (int)DataType.TIMESTAMP);
		}
	}
}
