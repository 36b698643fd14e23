/*
 * Conversion and formatting helpers for spreadsheet data. They map column letters to and from
 * zero-based indexes and split cell references into packed row and column numbers. They turn
 * numeric date serials into DateTime values and map cell type codes to schema type names and back.
 * FormatValue ties these together: it picks a formatting path by schema type and falls back to
 * decoding escaped text. The Require methods throw a ConnectorException when a named input is
 * missing.
 */
namespace SharePointConnector {
	using System;
	using System.Globalization;
	using EvdeFen.Sql;

	class ExcelHelper {
		private static long UnixEpochTicks = 621355968000000000L;
		private static long TicksPerMillisecond = 10000L;
		/// <summary>
		/// Pattern used by FormatValue for datetime cells: an ISO-style date and time with one
		/// fractional-second digit.
		/// </summary>
		private static SimpleDateFormat dateTimeFormat = new SimpleDateFormat("yyyy-MM-dd'T'HH:mm:ss.S");

		/// <summary>
		/// Treats the name as bijective base 26 with uppercase letters only and returns a
		/// zero-based index. For example "A" gives 0 and "AA" gives 1*26+1-1 = 26. An empty string
		/// gives -1.
		/// </summary>
		public static int ColumnNameToIndex(string c) {
			int d = 0;
			for (int j = 0; j < c.Length; j++) {
				d = d * 26 + c[j] - 'A' + 1;
			}
			d--;
			return d;
		}

		/// <summary>
		/// Inverse of ColumnNameToIndex. For 26, c becomes 27, j = 1, c = 1, so 'A' is inserted;
		/// the next pass inserts another 'A', giving "AA". A remainder of 0 means 'Z', which is why
		/// j is forced to 26. An input of -1 returns an empty string.
		/// </summary>
		public static string IndexToColumnName(int c) {
			TextBuffer d = new TextBuffer();
			c++;
			while (c > 0) {
				int j = c % 26;
				j = j == 0 ? 26 : j;
				c = (c - j) / 26;
				d.Insert(0, ((char)('A' + j - 1)).ToString()??"");
			}
			return d.ToString();
		}

		/// <summary>
		/// Letters of either case form the column, and the first non-letter ends it; every digit
		/// after that is gathered and other characters are skipped. Both parts are made zero-based,
		/// and the result holds the row in the high 32 bits and the column in the low 32. For
		/// example, "B3" gives (2 &lt;&lt; 32) | 1.
		/// </summary>
		public static long ParseCellReference(string c) {
			int d = 0;
			int j = 0;
			int k;
			int l = 0;
			for (; l < c.Length; l++) {
				k = c[l];
				if (k >= 'a' && k <= 'z') {
					d = d * 26 + k - 'a' + 1;
				} else {
					if (k < 'A' || k > 'Z') {
						break;
					}
					d = d * 26 + k - 'A' + 1;
				}
			}
			d--;
			while (l < c.Length) {
				k = c[l];
				l++;
				if (k >= '0' && k <= '9') {
					j = j * 10 + k - '0';
				}
			}
			j--;
			return ((j & 0x00000000FFFFFFFF) << 32) | (d & 0x00000000FFFFFFFF);
		}

		/// <summary>
		/// Serials above the largest supported value return DateTime.MaxValue. When d is set, the
		/// serial is treated as 1904-system and shifted by 1462 days. Serials below 60 gain a day
		/// because the 1900 system counts a leap day that the OLE automation calendar lacks.
		/// </summary>
		public static DateTime ToDateTime(double c, bool d) {
			if (c > 2958465.99) {
				return DateTime.MaxValue;
			}
			if (d) {
				c += 1462;
			}
			if (c < 60) {
				c++;
			}
			return FromOADate(c);
		}

		/// <summary>
		/// The parsed value is returned through d[0], so d needs at least one element. Parsing
		/// always uses the invariant culture with NumberStyles.Any, which allows signs, thousands
		/// separators, currency symbols and exponents.
		/// </summary>
		public static bool TryParseNumber(string c, double[] d) {
			CultureInfo j = CultureInfo.InvariantCulture;
			return double.TryParse(c, NumberStyles.Any, (IFormatProvider)j, out d[0]);
		}

		/// <summary>
		/// Rounds the day count to whole milliseconds, half away from zero. For negative inputs the
		/// fraction is mirrored, so the time of day stays positive. For example, -1.25 gives
		/// -108000000 ms, and subtracting twice (t % g) makes it -64800000. The constant 693593 is
		/// the number of days between DateTime's zero and the OLE automation base; the offset is
		/// added in milliseconds before scaling to ticks.
		/// </summary>
		public static DateTime FromOADate(double c) {
			const int g = 1000 * 60 * 60 * 24;
			const long m = 10000L;
			const long n = 864000000000L;
			const long p = 693593 * n;
			long t = (long)(c * g + (c >= 0 ? 0.5 : -0.5));
			if (t < 0) {
				t -= (t % g) * 2L;
			}
			t += p / m;
			t *= m;
			return new DateTime(t);
		}

		/// <summary>
		/// Matching is case-sensitive, unlike GetSchemaTypeCode. Null, empty, "e" and unknown codes
		/// all map to "string".
		/// </summary>
		public static string MapToSchemaType(string c) {
			if (AttributeMatcher.IsNullOrEmpty(c)) {
				return "string";
			} else if (c.Equals("date")) {
				return "datetime";
			} else if (c.Equals("n")) {
				return "double";
			} else if (c.Equals("b")) {
				return "bool";
			} else if (c.Equals("e")) {
				return "string";
			} else {
				return "string";
			}
		}

		/// <summary>
		/// Code 1 is numeric and becomes "datetime" only when d is set; code 6 is always
		/// "datetime". All other codes map to "string".
		/// </summary>
		public static string GetSchemaTypeName(int c, bool d) {
			switch (c) {
				case 0:
					return "string";
				case 1:
					if (d) {
						return "datetime";
					} else {
						return "double";
					}
				case 2:
					return "bool";
				case 3:
					return "string";
				case 4:
					return "string";
				case 6:
					return "datetime";
				default:
					return "string";
			}
		}

		/// <summary>
		/// Comparison ignores case. "double" and "datetime" both give 1, so converting back through
		/// GetSchemaTypeName needs the date flag to recover "datetime".
		/// </summary>
		public static int GetSchemaTypeCode(string c) {
			if (AttributeMatcher.IsNullOrEmpty(c)) {
				return 0;
			} else if (AttributeMatcher.EqualsIgnoreCase(c, "double") || AttributeMatcher.EqualsIgnoreCase(c, "datetime")) {
				return 1; // NUMERIC
			} else if (AttributeMatcher.EqualsIgnoreCase(c, "bool")) {
				return 2; // BOOLEAN
			} else { // STRING
				return 0;
			}
		}

		/// <summary>
		/// Parses with the invariant culture and reformats with d's number format using the default
		/// format, so "1234.5" under a comma-decimal culture becomes "1234,5". Text that does not
		/// parse is returned unchanged.
		/// </summary>
		public static string FormatNumber(string c, CultureInfo d) {
			double[] j = new double[1];
			if (TryParseNumber(c, j)) {
				IFormatProvider k = d.NumberFormat;
				return ((IFormattable)j[0]).ToString(null, k);
			} else {
				return c;
			}
		}

		/// <summary>
		/// d selects the path and j is passed to ToDateTime as the 1904 flag. For "bool", only "0"
		/// yields FALSE; any other text, including an empty one, yields TRUE. Datetime values must
		/// be numeric serials; other text is returned as it is.
		/// </summary>
		public static string FormatValue(string c, string d, bool j, CultureInfo k) {
			double[] l = new double[1];
			if (AttributeMatcher.EqualsIgnoreCase(d, "double")) {
				if (TryParseNumber(c, l)) {
					IFormatProvider m = k.NumberFormat;
					return ((IFormattable)l[0]).ToString(null, m);
				} else {
					return c;
				}
			} else if (AttributeMatcher.EqualsIgnoreCase(d, "bool")) {
				if (c.Equals("0")) {
					return "FALSE";
				} else {
					return "TRUE";
				}
			} else if (AttributeMatcher.EqualsIgnoreCase(d, "datetime")) {
				if (TryParseNumber(c, l)) {
					DateTime p = ToDateTime(l[0], j);
					return dateTimeFormat.Format(p);
				} else {
					return c;
				}
			} else {
				return DecodeEscapes(c);
			}
		}

		/// <summary>
		/// Each negative bound in c is taken from d, and an empty c is replaced by d entirely.
		/// Bounds that are already zero or positive are kept.
		/// </summary>
		public static CellRange3 MergeSettings(CellRange3 c, CellRange3 d) {
			if (c.IsEmpty()) {
				c = d;
			} else {
				if (c.FirstRow < 0) {
					c.FirstRow = d.FirstRow;
				}
				if (c.LastRow < 0) {
					c.LastRow = d.LastRow;
				}
				if (c.FirstColumn < 0) {
					c.FirstColumn = d.FirstColumn;
				}
				if (c.LastColumn < 0) {
					c.LastColumn = d.LastColumn;
				}
			}
			return c;
		}

		public static string ToTrimmedString(object c) {
			if (c == null) {
				return null;
			}
			return c.ToString().Trim();
		}

		/// <summary>
		/// Replaces _xHHHH_ sequences with the matching UTF-16 character. For example, "a_x0041_b"
		/// opens at index 1 and closes at index 7 with the hex text "0041", giving "aAb". Text
		/// after an opening underscore is held back until the closing one. An invalid sequence such
		/// as "_ab_" is written back verbatim, and its closing underscore does not start a new
		/// sequence. An unterminated tail is written back with its underscore.
		/// </summary>
		private static string DecodeEscapes(string c) {
			if (c == null) {
				return c;
			}
			bool d = false;
			int j = -1;
			TextBuffer k = new TextBuffer();
			for (int l = 0; l < c.Length; l++) {
				char m = c[l];
				if (m == '_') {
					if (d) {
						if (l - j == 5 && c[j] == 'x' && l - (j + 1) == 4) {
							try {
								long p = int.Parse(c.Substring(j + 1, l - (j + 1)), NumberStyles.HexNumber);
								k.Append((char)p);
								d = false;
								continue;
							}
							catch (Exception) { }
						}
						d = false;
						k.Append('_');
						k.Append(c.Substring(j, l - j));
						k.Append('_');
					} else {
						d = true;
						j = l + 1;
					}
				} else if (!d) {
					k.Append(m);
				}
			}
			if (d) {
				k.Append('_');
				k.Append(c.Substring(j, c.Length - j));
			}
			return k.ToString();
		}

		/// <summary>
		/// c names the input to check. Callers pass "sheet", "file" and "MetadataFile".
		/// </summary>
		public static void RequireSheet(string c, ConnectionContext d) {
			if (AttributeMatcher.IsNullOrEmpty(d.GetInput(c))) {
				throw new ConnectorException("CoreException", "A value must be specified for [" + c + "]");
			}
		}

		public static void RequireFile(string c, JsonNodeBuilder d) {
			// Throws when d.jlu(c) returns null or empty.
			if (AttributeMatcher.IsNullOrEmpty(d.jlu(c))) {
				throw new ConnectorException("CoreException", "A value must be specified for [" + c + "]");
			}
		}

		public static void RequireColumns(string c, JsonNodeBuilder d) {
			// Throws when d.jlk(c) returns zero.
			if (d.jlk(c) == 0) {
				throw new ConnectorException("CoreException", "A value must be specified for [" + c + "]");
			}
		}
	}
}
