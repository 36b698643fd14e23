/*
 * Evaluates spreadsheet lookup formulas and holds the function table that formula evaluation draws
 * from. VLOOKUP and HLOOKUP take a key row or column out of a CellGrid and build a typed
 * LookupCriterion from the lookup value. They then find a position either by a linear exact scan
 * or by a binary search that skips past keys of another type and moves forward to the last equal
 * key. FunctionRegistry resolves an upper-cased name first against a static table of built-in
 * singletons, then against per-instance entries. When a sheet locator is set, it falls back to a
 * CustomFunction that serializes its arguments to strings and hands them to that locator. The
 * remaining token classes supply symbols, precedences and shared singleton instances for
 * parentheses, the separator and the unary operators.
 */
using System;

namespace SharePointConnector {


	/// <summary>
	/// VLOOKUP and, through the HLOOKUP subclass, HLOOKUP share one Evaluate, and orientation is
	/// chosen at runtime from GetSymbol, so a subclass only needs to change the symbol. The
	/// arguments are the lookup value, a CellGrid, a 1-based row or column index and an optional
	/// approximate-match flag.
	/// </summary>
	internal class VLookupFunction : FunctionBase {
		public override object Evaluate(object[] args, bool coerce) {
			// The lookup value is not checked here; CreateCriterion decides later whether its type
			// can be matched at all.
			object lookupValue = args[0];
			object tableArg = args[1];
			// A table argument that is not a CellGrid yields InvalidValue before any other
			// argument is read.
			if (!(tableArg is CellGrid)) {
				return ErrorValue.InvalidValue;
			}

			CellGrid table = (CellGrid)tableArg;
			// The converted index is read back from indexHolder[0] once TryConvertToInt returns
			// true.
			int[] indexHolder = new int[1];
			if (!FormulaHelpers.TryConvertToInt(args[2], indexHolder, coerce)) {
				return ErrorValue.InvalidValue;
			}

			// Converts the 1-based index from the formula to 0-based, so an index of 1 selects the
			// key column or row itself, and 0 or a negative index falls into the InvalidValue
			// check below.
			int index = indexHolder[0] - 1;
			int rowCount = table.GetRowCount();
			int columnCount = table.GetColumnCount();
			if (index < 0) {
				return ErrorValue.InvalidValue;
			}

			// HLookupFunction overrides GetSymbol, so the same code searches across the first row
			// and returns from a lower row instead of searching down the first column.
			bool horizontal = GetSymbol().Equals("HLOOKUP");
			// An index past the table's extent is a reference error rather than a value error; for
			// example, VLOOKUP on a grid with 3 columns and index 4 gives 0-based 3 >= 3 and
			// returns InvalidReference.
			if (horizontal) {
				if (index >= rowCount) {
					return ErrorValue.InvalidReference;
				}
			} else if (index >= columnCount) {
				return ErrorValue.InvalidReference;
			}

			// The index arithmetic below treats the flat array as row-major, with the cell at row
			// r, column c sitting at r * columnCount + c.
			object[] values = table.ToValueArray(false);
			object[] keys;
			// For HLOOKUP the keys are the first columnCount entries, which form the top row.
			if (horizontal) {
				keys = new object[columnCount];
				ArrayUtil.p(values, 0, keys, 0, columnCount);
			} else {
				// For VLOOKUP each row contributes its first cell; with 4 rows and 3 columns the
				// keys come from entries 0, 3, 6 and 9.
				keys = new object[rowCount];
				for (int i = 0; i < rowCount; i++) {
					keys[i] = values[i * columnCount];
				}
			}

			// Unsupported lookup value types come back as the shared Unmatched instance, which is
			// compared by reference. Its Compare throws, so this check must stay before any
			// search.
			LookupCriterion criterion = LookupCriterion.CreateCriterion(lookupValue, coerce);
			if (criterion == LookupCriterion.Unmatched) {
				return ErrorValue.InvalidValue;
			}

			// Without a fourth argument the search is approximate.
			bool approximate = true;
			if (args.Length > 3) {
				bool[] approximateHolder = new bool[1];
				// A fourth argument that cannot be converted is an error; it does not fall back to
				// the approximate default.
				if (!FormulaHelpers.TryConvertToBool(args[3], approximateHolder, coerce)) {
					return ErrorValue.InvalidValue;
				}

				approximate = approximateHolder[0];
			}

			int position;
			// Approximate mode depends on keys sorted ascending, while LinearSearch needs no
			// ordering and returns only an exact match.
			if (approximate) {
				position = BinarySearch(keys, criterion);
			} else {
				position = LinearSearch(keys, criterion);
			}

			// A negative position means no exact match in linear mode. In approximate mode it
			// means every comparable key examined was greater than the lookup value.
			if (position < 0) {
				return ErrorValue.NotAvailable;
			}

			// For HLOOKUP the row is index and the column is position. In the vertical case, a
			// 3-row, 2-column grid with index 1 and position 2 reads values[2 * 2 + 1] =
			// values[5], the second cell of the third row.
			if (horizontal) {
				return values[index * columnCount + position];
			}

			return values[position * columnCount + index];
		}

		public override string GetSymbol() => "VLOOKUP";

		/// <summary>
		/// Three or four arguments are accepted; the fourth is the optional approximate flag.
		/// </summary>
		public override int MaxArgs() => 4;

		public override int MinArgs() => 3;

		/// <summary>
		/// Searches the inclusive range 0..Length-1. Compare returns 1 when the target is greater
		/// than the key, -1 when it is smaller, 0 on a match and -2 for a key of another type. A
		/// result of -1 narrows to the lower half and anything else to the upper half, and once the
		/// range is empty, low - 1 is the last key below the target. Trace with keys 10, 20, 30 and
		/// target 25: middle 1 gives 1, so low becomes 2; middle 2 gives -1, so high becomes 1; the
		/// range is now empty and 1 is returned, selecting 20.
		/// </summary>
		private int BinarySearch(object[] keys, LookupCriterion criterion) {
			BinarySearchRange range = new BinarySearchRange(keys.Length - 1);
			int middle;
			while (true) {
				middle = range.Middle();
				if (middle < 0) {
					// If every key is above the target, low stays 0 and the result is -1, which
					// Evaluate turns into NotAvailable. An empty key array also ends here on the
					// first pass, because high starts at -1.
					return range.GetLow() - 1;
				}

				int comparison = criterion.Compare(keys[middle]);
				// An incomparable key gives no direction, so SkipIncomparable scans forward from
				// it. When it returns -1 it has already narrowed the range, and the loop picks a
				// new middle.
				if (comparison == -2) {
					int next = SkipIncomparable(keys, criterion, range, middle);
					if (next < 0) {
						continue;
					}

					// SkipIncomparable returns a non-negative index only for an equal key, so the
					// recomputed comparison is 0 and the loop exits below.
					middle = next;
					comparison = criterion.Compare(keys[middle]);
				}

				if (comparison == 0) {
					break;
				}

				range.Adjust(middle, comparison == -1);
			}

			// After a hit, scanning forward up to the current inclusive high returns the last of a
			// run of equal keys. Trace with keys 10, 20, 20, 30 and target 20: the first middle is
			// 1 and matches, LastMatchIndex(1, 4) sees 20 at 2 and 30 at 3, and it returns 2.
			return LastMatchIndex(keys, criterion, middle, range.GetHigh() + 1);
		}

		/// <summary>
		/// Returns the first exactly matching index, so with duplicate keys the earliest row or
		/// column wins, unlike the approximate path, which prefers the last of the run.
		/// Incomparable keys (-2) never match.
		/// </summary>
		private int LinearSearch(object[] keys, LookupCriterion criterion) {
			for (int i = 0; i < keys.Length; i++) {
				if (criterion.Compare(keys[i]) == 0) {
					return i;
				}
			}

			// -1 means no key matched, which Evaluate maps to NotAvailable.
			return -1;
		}

		/// <summary>
		/// Walks from start + 1 while keys keep comparing equal and returns the index just before
		/// the first one that differs. Start itself is taken as a match.
		/// </summary>
		private int LastMatchIndex(object[] keys, LookupCriterion criterion, int start, int end) {
			for (int i = start + 1; i < end; i++) {
				if (criterion.Compare(keys[i]) != 0) {
					return i - 1;
				}
			}

			// With end one past the inclusive upper bound of the search range, this never returns
			// an index below start.
			return Math.Max(start, end - 1);
		}

		/// <summary>
		/// Moves right from start past keys whose comparison is -2, stopping at a comparable key or
		/// at the range's inclusive high. Each path either narrows the shared range and returns -1,
		/// or returns the index of an equal key without touching the range.
		/// </summary>
		private int SkipIncomparable(object[] keys, LookupCriterion criterion, BinarySearchRange range, int start) {
			int position = start;
			int high = range.GetHigh();
			int comparison;
			do {
				position++;
				// When the scan reaches high, the search continues only below start, since high
				// becomes start - 1.
				if (position == high) {
					range.Adjust(start, true);
					return -1;
				}

				comparison = criterion.Compare(keys[position]);
				// A key greater than the target directly before high also sends the search below
				// start.
				if (comparison == -1 && position == high - 1) {
					range.Adjust(start, true);
					return -1;
				}
			} while (comparison == -2);

			// Any other comparable result narrows around position. For example, with start 2, a -2
			// key at 3 and a smaller key at 4, low becomes 5.
			if (comparison == 0) {
				return position;
			}

			range.Adjust(position, comparison == -1);
			return -1;
		}
	}

	/// <summary>
	/// Only the symbol differs: VLookupFunction.Evaluate reads GetSymbol to switch to row-wise keys
	/// and results, and the registry keeps one instance under "HLOOKUP".
	/// </summary>
	internal sealed class HLookupFunction : VLookupFunction {
		public override string GetSymbol() => "HLOOKUP";
	}

	/// <summary>
	/// Clamps a comparison result to -1, 0 or 1, so callers can test for exactly -1 and keep -2
	/// free as the incomparable marker; CompareTo and string.Compare promise only the sign.
	/// </summary>
	internal sealed class ComparisonSign {
		public static int Normalize(int value) {
			if (value < 0) {
				return -1;
			}

			if (value > 0) {
				return 1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Base for typed comparisons against a fixed target. Compare reports the target relative to
	/// the key (1 when the target is larger), or -2 when the key's type does not fit, which the
	/// binary search treats as a key to skip.
	/// </summary>
	internal class LookupCriterion {
		/// <summary>
		/// Only NumericCriterion reads this flag, passing it on to the double conversion of each
		/// key.
		/// </summary>
		protected internal bool CoerceOperands;

		/// <summary>
		/// Stands for lookup values of unsupported type; Evaluate compares against it by reference,
		/// and its Compare throws NotSupportedException.
		/// </summary>
		public static LookupCriterion Unmatched = new LookupCriterion(false);

		protected internal LookupCriterion(bool coerceOperands) {
			CoerceOperands = coerceOperands;
		}

		/// <summary>
		/// Throws unless overridden; of the instances created in this code, only Unmatched keeps
		/// this behaviour.
		/// </summary>
		public virtual int Compare(object value) => throw new NotSupportedException();

		/// <summary>
		/// Chooses the criterion from the runtime type of the lookup value. Null becomes numeric
		/// zero, so an empty lookup value matches a key of 0, while strings, bools, and numbers or
		/// DateTime values each get their own subclass.
		/// </summary>
		public static LookupCriterion CreateCriterion(object value, bool coerce) {
			if (value == null) {
				return new NumericCriterion(0.0, coerce);
			}

			if (value is string) {
				return new TextCriterion((string)value, coerce);
			}

			if (value is bool) {
				return new BooleanCriterion((bool)value, coerce);
			}

			if (FormulaHelpers.IsNumericType(value) || value is DateTime) {
				double[] number = new double[1];
				FormulaHelpers.TryConvertToDouble(value, number, coerce);
				return new NumericCriterion(number[0], coerce);
			}

			// Any other type gets Unmatched, which Evaluate turns into InvalidValue.
			return Unmatched;
		}
	}

	/// <summary>
	/// Matches number and DateTime keys against a double target; text and boolean keys compare as
	/// -2 and are skipped.
	/// </summary>
	internal sealed class NumericCriterion : LookupCriterion {
		private double target;

		public NumericCriterion(double target, bool coerce) : base(coerce) => this.target = target;

		public override int Compare(object value) {
			if (!FormulaHelpers.IsNumericType(value) && !(value is DateTime)) {
				return -2;
			}

			double[] number = new double[1];
			FormulaHelpers.TryConvertToDouble(value, number, CoerceOperands);
			// For example, target 25 against key 30 gives -1, so the binary search looks lower.
			return ComparisonSign.Normalize(target.CompareTo(number[0]));
		}
	}

	/// <summary>
	/// Orders false below true; keys that are not bool give -2.
	/// </summary>
	internal sealed class BooleanCriterion : LookupCriterion {
		private bool target;

		public BooleanCriterion(bool target, bool coerce) : base(coerce) => this.target = target;

		public override int Compare(object value) {
			if (!(value is bool)) {
				return -2;
			}

			if (target == (bool)value) {
				return 0;
			}

			// Reached only when the values differ, so a true target ranks above a false key.
			if (target) {
				return 1;
			}

			return -1;
		}
	}

	/// <summary>
	/// Matches text without regard to case, since both sides are lowered before comparing, so "abc"
	/// equals "ABC". Non-string keys give -2, so numbers stored as numbers never match a text
	/// lookup.
	/// </summary>
	internal sealed class TextCriterion : LookupCriterion {
		private string target;

		public TextCriterion(string target, bool coerce) : base(coerce) => this.target = target;

		public override int Compare(object value) {
			if (!(value is string)) {
				return -2;
			}

			string text = FormulaHelpers.ToDisplayString(value);
			// ToLower and string.Compare(string, string) both use the current culture, so ordering
			// and equality can vary with it.
			return ComparisonSign.Normalize(string.Compare(target.ToLower(), text.ToLower()));
		}
	}

	/// <summary>
	/// Inclusive index range for the binary search; low starts at 0 and high at the value passed
	/// in, and the range is empty once high &lt; low.
	/// </summary>
	internal sealed class BinarySearchRange {
		private int low;

		private int high;

		public BinarySearchRange(int high) => this.high = high;

		/// <summary>
		/// Returns -1 for an empty range, which the search treats as its stop signal, and otherwise
		/// the floored midpoint; for example, low 0 and high 3 give 1.
		/// </summary>
		public int Middle() {
			if (high < low) {
				return -1;
			}

			return (low + high) / 2;
		}

		public int GetLow() => low;

		public int GetHigh() => high;

		/// <summary>
		/// Drops position and everything above it when below is true, or position and everything
		/// under it when below is false; position itself is never kept.
		/// </summary>
		public void Adjust(int position, bool below) {
			if (below) {
				high = position - 1;
			} else {
				low = position + 1;
			}
		}
	}

	/// <summary>
	/// FunctionRegistry creates this for names it cannot otherwise resolve. It renders each
	/// argument as formula-style text, passes the name and those strings to the sheet locator, and
	/// turns the reply back into a number or a string. The name must be set with SetFunctionName
	/// before Evaluate.
	/// </summary>
	internal sealed class CustomFunction : FunctionBase {
		private string functionName;

		private ISheetLocator locator;

		public CustomFunction(ISheetLocator locator) => this.locator = locator;

		public override object Evaluate(object[] args, bool coerce) {
			// Slot 0 holds the function name, so argument i goes to slot i + 1.
			string[] callArgs = new string[args.Length + 1];
			callArgs[0] = functionName;
			for (int i = 0; i < args.Length; i++) {
				callArgs[i + 1] = "";
				// A grid is written as an array literal with ";" between rows and "," between
				// cells. For example, a 2x2 grid of 1, 2, 3, 4 becomes {1,2;3,4}: j = 1 completes
				// a row and is not last, so ";" follows, and j = 3 is last and gets no separator.
				if (args[i] is CellGrid) {
					callArgs[i + 1] += "{";
					CellGrid range = (CellGrid)args[i];
					object[] values = range.ToValueArray(false);
					int columnCount = range.GetColumnCount();
					string rowSeparator = ";";
					for (int j = 0; j < values.Length; j++) {
						if (values[j] is ErrorValue) {
							callArgs[i + 1] += ((ErrorValue)values[j]).GetText();
						} else if (values[j] is double) {
							// Doubles go through default string concatenation, so their formatting
							// follows the current culture.
							callArgs[i + 1] += (double)values[j];
						} else if (values[j] == null) {
							// Empty cells are written as the literal word null.
							callArgs[i + 1] += "null";
						} else if (values[j] is string) {
							// Strings are wrapped in double quotes as they stand.
							callArgs[i + 1] += "\"" + values[j] + "\"";
						} else {
							callArgs[i + 1] += FormulaHelpers.ToDisplayString(values[j]);
						}

						if ((j + 1) % columnCount == 0 && j != values.Length - 1) {
							callArgs[i + 1] += rowSeparator;
						} else if (j != values.Length - 1) {
							callArgs[i + 1] += ",";
						}
					}

					callArgs[i + 1] += "}";
				} else if (args[i] is ErrorValue) {
					// A lone error argument is sent as its error text, unquoted, unlike strings.
					callArgs[i + 1] = ((ErrorValue)args[i]).GetText();
				} else if (args[i] is DateTime) {
					// Dates are sent in DateTime.ToString form, which depends on the current
					// culture.
					callArgs[i + 1] = args[i].ToString();
				} else if (args[i] is string) {
					callArgs[i + 1] = "\"" + args[i] + "\"";
				} else {
					callArgs[i + 1] = FormulaHelpers.ToDisplayString(args[i]);
				}
			}

			// The locator's reply is cast to string, so a reply of any other type makes the cast
			// throw InvalidCastException.
			string text = (string)locator.CallFunction(callArgs);
			double[] number = new double[1];
			// A reply that parses as a number is returned as a double.
			if (SpreadsheetHelpers.TryParseDouble(text, number)) {
				return number[0];
			}

			object result = text;
			// An empty reply becomes 0, boxed as an int rather than a double.
			if (text.Equals("")) {
				result = 0;
			} else if (text.Length > 2 && text[0] == '"' && text[text.Length - 1] == '"') {
				result = StringHelper.Substring(text, 1, text.Length - 1);
			}

			return result;
		}

		public override int MaxArgs() => 255;

		public override int MinArgs() => 0;

		/// <summary>
		/// Returns whatever SetFunctionName stored, which GetFunction sets to the name as the
		/// caller wrote it, not upper-cased.
		/// </summary>
		public override string GetSymbol() => functionName;

		public void SetFunctionName(string name) => functionName = name;
	}

	/// <summary>
	/// Maps formula function names to implementations. Built-ins are created once in the static
	/// constructor and shared by every registry, and each instance adds its own custom table plus
	/// an optional sheet locator that enables the CustomFunction fallback.
	/// </summary>
	internal class FunctionRegistry {
		/// <summary>
		/// One shared instance per built-in, reachable directly through these static fields as well
		/// as through the name table.
		/// </summary>
		internal static FunctionBase AddressFunction;

		internal static FunctionBase ChooseFunction;

		internal static FunctionBase ColumnFunction;

		internal static FunctionBase ColumnsFunction;

		internal static FunctionBase IndexFunction;

		internal static FunctionBase RowFunction;

		internal static FunctionBase RowsFunction;

		internal static FunctionBase HLookupFunction;

		internal static FunctionBase VLookupFunction;

		internal static FunctionBase ErrorTypeFunction;

		internal static FunctionBase IsBlankFunction;

		internal static FunctionBase IsErrFunction;

		internal static FunctionBase IsEvenFunction;

		internal static FunctionBase IsErrorFunction;

		internal static FunctionBase IsLogicalFunction;

		internal static FunctionBase IsNaFunction;

		internal static FunctionBase IsNonTextFunction;

		internal static FunctionBase IsNumberFunction;

		internal static FunctionBase IsOddFunction;

		internal static FunctionBase IsRefFunction;

		internal static FunctionBase IsTextFunction;

		internal static FunctionBase ToNumberFunction;

		internal static FunctionBase NaFunction;

		internal static FunctionBase TypeFunction;

		internal static FunctionBase DateFunction;

		internal static FunctionBase DateValueFunction;

		internal static FunctionBase DayFunction;

		internal static FunctionBase Days360Function;

		internal static FunctionBase EDateFunction;

		internal static FunctionBase EOMonthFunction;

		internal static FunctionBase HourFunction;

		internal static FunctionBase MinuteFunction;

		internal static FunctionBase MonthFunction;

		internal static FunctionBase NowFunction;

		internal static FunctionBase SecondFunction;

		internal static FunctionBase TimeFunction;

		internal static FunctionBase TimeValueFunction;

		internal static FunctionBase TodayFunction;

		internal static FunctionBase WeekdayFunction;

		internal static FunctionBase WeekNumFunction;

		internal static FunctionBase YearFunction;

		internal static FunctionBase FrenchYearFunction;

		internal static FunctionBase AbsFunction;

		internal static FunctionBase AcosFunction;

		internal static FunctionBase AcoshFunction;

		internal static FunctionBase AsinFunction;

		internal static FunctionBase AsinhFunction;

		internal static FunctionBase AtanFunction;

		internal static FunctionBase Atan2Function;

		internal static FunctionBase AtanhFunction;

		internal static FunctionBase AverageFunction;

		internal static FunctionBase CeilingFunction;

		internal static FunctionBase CombinFunction;

		internal static FunctionBase CosFunction;

		internal static FunctionBase CoshFunction;

		internal static FunctionBase SumFunction;

		internal static FunctionBase SumIfFunction;

		internal static FunctionBase SumProductFunction;

		internal static FunctionBase SumSqFunction;

		internal static FunctionBase SumX2MY2Function;

		internal static FunctionBase SumX2PY2Function;

		internal static FunctionBase SumXMY2Function;

		internal static FunctionBase DegreesFunction;

		internal static FunctionBase EvenFunction;

		internal static FunctionBase ExpFunction;

		internal static FunctionBase FactFunction;

		internal static FunctionBase FactDoubleFunction;

		internal static FunctionBase FloorFunction;

		internal static FunctionBase GcdFunction;

		internal static FunctionBase IntFunction;

		internal static FunctionBase LcmFunction;

		internal static FunctionBase LnFunction;

		internal static FunctionBase LogFunction;

		internal static FunctionBase Log10Function;

		internal static FunctionBase ModFunction;

		internal static FunctionBase OddFunction;

		internal static FunctionBase PiFunction;

		internal static FunctionBase PowerFunction;

		internal static FunctionBase ProductFunction;

		internal static FunctionBase QuotientFunction;

		internal static FunctionBase RadiansFunction;

		internal static FunctionBase RandFunction;

		internal static FunctionBase RandBetweenFunction;

		internal static FunctionBase RoundFunction;

		internal static FunctionBase RoundDownFunction;

		internal static FunctionBase RoundUpFunction;

		internal static FunctionBase SeriesSumFunction;

		internal static FunctionBase SignFunction;

		internal static FunctionBase SinFunction;

		internal static FunctionBase SinhFunction;

		internal static FunctionBase SqrtFunction;

		internal static FunctionBase SqrtPiFunction;

		internal static FunctionBase TanFunction;

		internal static FunctionBase TanhFunction;

		internal static FunctionBase TruncFunction;

		internal static FunctionBase AndFunction;

		internal static FunctionBase IfFunction;

		internal static FunctionBase TrueFunction;

		internal static FunctionBase FalseFunction;

		internal static FunctionBase OrFunction;

		internal static FunctionBase NotFunction;

		internal static FunctionBase CountFunction;

		internal static FunctionBase CountAFunction;

		internal static FunctionBase CountBlankFunction;

		internal static FunctionBase CountIfFunction;

		internal static FunctionBase MaxFunction;

		internal static FunctionBase MinFunction;

		internal static FunctionBase StdevFunction;

		internal static FunctionBase StdevPFunction;

		internal static FunctionBase SubtotalFunction;

		internal static FunctionBase VarFunction;

		internal static FunctionBase VarpFunction;

		internal static FunctionBase TrimFunction;

		internal static FunctionBase MidFunction;

		internal static FunctionBase LeftFunction;

		internal static FunctionBase RightFunction;

		internal static FunctionBase CharFunction;

		internal static FunctionBase CleanFunction;

		internal static FunctionBase ConcatenateFunction;

		internal static FunctionBase ExactFunction;

		internal static FunctionBase LenFunction;

		internal static FunctionBase LowerFunction;

		internal static FunctionBase UpperFunction;

		internal static FunctionBase ReplaceFunction;

		internal static FunctionBase FindFunction;

		internal static FunctionBase ProperFunction;

		internal static FunctionBase ReptFunction;

		internal static FunctionBase SubstituteFunction;

		internal static FunctionBase TFunction;

		internal static FunctionBase ValueFunction;

		internal static FunctionBase FixedFunction;

		internal static FunctionBase DollarFunction;

		internal static FunctionBase CodeFunction;

		internal static FunctionBase SearchFunction;

		/// <summary>
		/// Static, so it is filled once and read by all instances; its keys are upper-case names.
		/// </summary>
		private static LookupTable<string, FunctionBase> builtinFunctions;

		private LookupTable<string, FunctionBase> customFunctions;

		private ISheetLocator context;

		/// <summary>
		/// A new registry starts with an empty custom table and no context, so until SetContext is
		/// called, unknown names resolve to null.
		/// </summary>
		public FunctionRegistry() {
			customFunctions = new LookupTable<string, FunctionBase>();
			context = null;
		}

		/// <summary>
		/// Every field is assigned before the table is built, so each Set below stores a live
		/// instance. Some keys differ from their field names: "N" maps to ToNumberFunction, "T" to
		/// TFunction and "ANNEE" to FrenchYearFunction.
		/// </summary>
		static FunctionRegistry()
		{
			AddressFunction = new AddressFunction();
			ChooseFunction = new ChooseFunction();
			ColumnFunction = new ColumnFunction();
			ColumnsFunction = new ColumnsFunction();
			IndexFunction = new IndexFunction();
			RowFunction = new RowFunction();
			RowsFunction = new RowsFunction();
			HLookupFunction = new HLookupFunction();
			VLookupFunction = new VLookupFunction();
			ErrorTypeFunction = new ErrorTypeFunction();
			IsBlankFunction = new IsBlankFunction();
			IsErrFunction = new IsErrFunction();
			IsEvenFunction = new IsEvenFunction();
			IsErrorFunction = new IsErrorFunction();
			IsLogicalFunction = new IsLogicalFunction();
			IsNaFunction = new IsNaFunction();
			IsNonTextFunction = new IsNonTextFunction();
			IsNumberFunction = new IsNumberFunction();
			IsOddFunction = new IsOddFunction();
			IsRefFunction = new IsRefFunction();
			IsTextFunction = new IsTextFunction();
			ToNumberFunction = new NumberValueFunction();
			NaFunction = new NaFunction();
			TypeFunction = new TypeFunction();
			DateFunction = new DateFunction();
			DateValueFunction = new DateValueFunction();
			DayFunction = new DayFunction();
			Days360Function = new Days360Function();
			EDateFunction = new EDateFunction();
			EOMonthFunction = new EOMonthFunction();
			HourFunction = new HourFunction();
			MinuteFunction = new MinuteFunction();
			MonthFunction = new MonthFunction();
			NowFunction = new NowFunction();
			SecondFunction = new SecondFunction();
			TimeFunction = new TimeFunction();
			TimeValueFunction = new TimeValueFunction();
			TodayFunction = new TodayFunction();
			WeekdayFunction = new WeekdayFunction();
			WeekNumFunction = new WeekNumFunction();
			YearFunction = new YearFunction();
			FrenchYearFunction = new YearAliasFunction();
			AbsFunction = new AbsFunction();
			AcosFunction = new AcosFunction();
			AcoshFunction = new AcoshFunction();
			AsinFunction = new AsinFunction();
			AsinhFunction = new AsinhFunction();
			AtanFunction = new AtanFunction();
			Atan2Function = new Atan2Function();
			AtanhFunction = new AtanhFunction();
			AverageFunction = new AverageFunction();
			CeilingFunction = new CeilingFunction();
			CombinFunction = new CombinFunction();
			CosFunction = new CosFunction();
			CoshFunction = new CoshFunction();
			SumFunction = new SumFunction();
			SumIfFunction = new SumIfFunction();
			SumProductFunction = new SumProductFunction();
			SumSqFunction = new SumSquaresFunction();
			SumX2MY2Function = new SumX2MinusY2Function();
			SumX2PY2Function = new SumX2PlusY2Function();
			SumXMY2Function = new SumXMinusY2Function();
			DegreesFunction = new DegreesFunction();
			EvenFunction = new EvenFunction();
			ExpFunction = new ExpFunction();
			FactFunction = new FactFunction();
			FactDoubleFunction = new FactDoubleFunction();
			FloorFunction = new FloorFunction();
			GcdFunction = new GcdFunction();
			IntFunction = new IntFunction();
			LcmFunction = new LcmFunction();
			LnFunction = new LnFunction();
			LogFunction = new LogFunction();
			Log10Function = new Log10Function();
			ModFunction = new ModFunction();
			OddFunction = new OddFunction();
			PiFunction = new PiFunction();
			PowerFunction = new PowerFunction();
			ProductFunction = new ProductFunction();
			QuotientFunction = new QuotientFunction();
			RadiansFunction = new RadiansFunction();
			RandFunction = new RandFunction();
			RandBetweenFunction = new RandBetweenFunction();
			RoundFunction = new RoundFunction();
			RoundDownFunction = new RoundDownFunction();
			RoundUpFunction = new RoundUpFunction();
			SeriesSumFunction = new SeriesSumFunction();
			SignFunction = new SignFunction();
			SinFunction = new SinFunction();
			SinhFunction = new SinhFunction();
			SqrtFunction = new SqrtFunction();
			SqrtPiFunction = new SqrtPiFunction();
			TanFunction = new TanFunction();
			TanhFunction = new TanhFunction();
			TruncFunction = new TruncateFunction();
			AndFunction = new AndFunction();
			IfFunction = new IfFunction();
			TrueFunction = new TrueFunction();
			FalseFunction = new FalseFunction();
			OrFunction = new OrFunction();
			NotFunction = new NotFunction();
			CountFunction = new CountFunction();
			CountAFunction = new CountAFunction();
			CountBlankFunction = new CountBlankFunction();
			CountIfFunction = new CountIfFunction();
			MaxFunction = new MaxFunction();
			MinFunction = new MinFunction();
			StdevFunction = new StdevFunction();
			StdevPFunction = new StdevPFunction();
			SubtotalFunction = new SubtotalFunction();
			VarFunction = new VarFunction();
			VarpFunction = new VarPFunction();
			TrimFunction = new TrimFunction();
			MidFunction = new MidFunction();
			LeftFunction = new LeftFunction();
			RightFunction = new RightFunction();
			CharFunction = new CharFunction();
			CleanFunction = new CleanFunction();
			ConcatenateFunction = new ConcatenateFunction();
			ExactFunction = new ExactFunction();
			LenFunction = new LenFunction();
			LowerFunction = new LowerFunction();
			UpperFunction = new UpperFunction();
			ReplaceFunction = new ReplaceFunction();
			FindFunction = new FindFunction();
			ProperFunction = new ProperFunction();
			ReptFunction = new ReptFunction();
			SubstituteFunction = new SubstituteFunction();
			TFunction = new TextFunction();
			ValueFunction = new ValueFunction();
			FixedFunction = new FixedFunction();
			DollarFunction = new DollarFunction();
			CodeFunction = new CodeFunction();
			SearchFunction = new SearchFunction();
			// Set overwrites, so registering a name twice would keep only the later function.
			builtinFunctions = new LookupTable<string, FunctionBase>();
			builtinFunctions.Set("ADDRESS", AddressFunction);
			builtinFunctions.Set("CHOOSE", ChooseFunction);
			builtinFunctions.Set("COLUMN", ColumnFunction);
			builtinFunctions.Set("COLUMNS", ColumnsFunction);
			builtinFunctions.Set("INDEX", IndexFunction);
			builtinFunctions.Set("ROW", RowFunction);
			builtinFunctions.Set("ROWS", RowsFunction);
			builtinFunctions.Set("VLOOKUP", VLookupFunction);
			builtinFunctions.Set("HLOOKUP", HLookupFunction);
			builtinFunctions.Set("ERROR.TYPE", ErrorTypeFunction);
			builtinFunctions.Set("ISBLANK", IsBlankFunction);
			builtinFunctions.Set("ISERR", IsErrFunction);
			builtinFunctions.Set("ISEVEN", IsEvenFunction);
			builtinFunctions.Set("ISERROR", IsErrorFunction);
			builtinFunctions.Set("ISLOGICAL", IsLogicalFunction);
			builtinFunctions.Set("ISNA", IsNaFunction);
			builtinFunctions.Set("ISNONTEXT", IsNonTextFunction);
			builtinFunctions.Set("ISNUMBER", IsNumberFunction);
			builtinFunctions.Set("ISODD", IsOddFunction);
			builtinFunctions.Set("ISREF", IsRefFunction);
			builtinFunctions.Set("ISTEXT", IsTextFunction);
			builtinFunctions.Set("N", ToNumberFunction);
			builtinFunctions.Set("NA", NaFunction);
			builtinFunctions.Set("TYPE", TypeFunction);
			builtinFunctions.Set("DATE", DateFunction);
			builtinFunctions.Set("DATEVALUE", DateValueFunction);
			builtinFunctions.Set("DAY", DayFunction);
			builtinFunctions.Set("DAYS360", Days360Function);
			builtinFunctions.Set("EDATE", EDateFunction);
			builtinFunctions.Set("EOMONTH", EOMonthFunction);
			builtinFunctions.Set("HOUR", HourFunction);
			builtinFunctions.Set("MINUTE", MinuteFunction);
			builtinFunctions.Set("MONTH", MonthFunction);
			builtinFunctions.Set("NOW", NowFunction);
			builtinFunctions.Set("SECOND", SecondFunction);
			builtinFunctions.Set("TIME", TimeFunction);
			builtinFunctions.Set("TIMEVALUE", TimeValueFunction);
			builtinFunctions.Set("TODAY", TodayFunction);
			builtinFunctions.Set("WEEKDAY", WeekdayFunction);
			builtinFunctions.Set("WEEKNUM", WeekNumFunction);
			builtinFunctions.Set("YEAR", YearFunction);
			builtinFunctions.Set("ANNEE", FrenchYearFunction);
			builtinFunctions.Set("ABS", AbsFunction);
			builtinFunctions.Set("ACOS", AcosFunction);
			builtinFunctions.Set("ACOSH", AcoshFunction);
			builtinFunctions.Set("ASIN", AsinFunction);
			builtinFunctions.Set("ASINH", AsinhFunction);
			builtinFunctions.Set("ATAN", AtanFunction);
			builtinFunctions.Set("ATAN2", Atan2Function);
			builtinFunctions.Set("ATANH", AtanhFunction);
			builtinFunctions.Set("AVERAGE", AverageFunction);
			builtinFunctions.Set("CEILING", CeilingFunction);
			builtinFunctions.Set("COMBIN", CombinFunction);
			builtinFunctions.Set("COS", CosFunction);
			builtinFunctions.Set("COSH", CoshFunction);
			builtinFunctions.Set("SUM", SumFunction);
			builtinFunctions.Set("SUMIF", SumIfFunction);
			builtinFunctions.Set("SUMPRODUCT", SumProductFunction);
			builtinFunctions.Set("SUMSQ", SumSqFunction);
			builtinFunctions.Set("SUMX2MY2", SumX2MY2Function);
			builtinFunctions.Set("SUMX2PY2", SumX2PY2Function);
			builtinFunctions.Set("SUMXMY2", SumXMY2Function);
			builtinFunctions.Set("DEGREES", DegreesFunction);
			builtinFunctions.Set("EVEN", EvenFunction);
			builtinFunctions.Set("EXP", ExpFunction);
			builtinFunctions.Set("FACT", FactFunction);
			builtinFunctions.Set("FACTDOUBLE", FactDoubleFunction);
			builtinFunctions.Set("FLOOR", FloorFunction);
			builtinFunctions.Set("GCD", GcdFunction);
			builtinFunctions.Set("INT", IntFunction);
			builtinFunctions.Set("LCM", LcmFunction);
			builtinFunctions.Set("LN", LnFunction);
			builtinFunctions.Set("LOG", LogFunction);
			builtinFunctions.Set("LOG10", Log10Function);
			builtinFunctions.Set("MOD", ModFunction);
			builtinFunctions.Set("ODD", OddFunction);
			builtinFunctions.Set("PI", PiFunction);
			builtinFunctions.Set("POWER", PowerFunction);
			builtinFunctions.Set("PRODUCT", ProductFunction);
			builtinFunctions.Set("QUOTIENT", QuotientFunction);
			builtinFunctions.Set("RADIANS", RadiansFunction);
			builtinFunctions.Set("RAND", RandFunction);
			builtinFunctions.Set("RANDBETWEEN", RandBetweenFunction);
			builtinFunctions.Set("ROUND", RoundFunction);
			builtinFunctions.Set("ROUNDDOWN", RoundDownFunction);
			builtinFunctions.Set("ROUNDUP", RoundUpFunction);
			builtinFunctions.Set("SERIESSUM", SeriesSumFunction);
			builtinFunctions.Set("SIGN", SignFunction);
			builtinFunctions.Set("SIN", SinFunction);
			builtinFunctions.Set("SINH", SinhFunction);
			builtinFunctions.Set("SQRT", SqrtFunction);
			builtinFunctions.Set("SQRTPI", SqrtPiFunction);
			builtinFunctions.Set("TAN", TanFunction);
			builtinFunctions.Set("TANH", TanhFunction);
			builtinFunctions.Set("TRUNC", TruncFunction);
			builtinFunctions.Set("AND", AndFunction);
			builtinFunctions.Set("IF", IfFunction);
			builtinFunctions.Set("TRUE", TrueFunction);
			builtinFunctions.Set("FALSE", FalseFunction);
			builtinFunctions.Set("OR", OrFunction);
			builtinFunctions.Set("NOT", NotFunction);
			builtinFunctions.Set("MAX", MaxFunction);
			builtinFunctions.Set("MIN", MinFunction);
			builtinFunctions.Set("COUNT", CountFunction);
			builtinFunctions.Set("COUNTA", CountAFunction);
			builtinFunctions.Set("COUNTBLANK", CountBlankFunction);
			builtinFunctions.Set("COUNTIF", CountIfFunction);
			builtinFunctions.Set("STDEV", StdevFunction);
			builtinFunctions.Set("STDEVP", StdevPFunction);
			builtinFunctions.Set("VAR", VarFunction);
			builtinFunctions.Set("VARP", VarpFunction);
			builtinFunctions.Set("SUBTOTAL", SubtotalFunction);
			builtinFunctions.Set("TRIM", TrimFunction);
			builtinFunctions.Set("MID", MidFunction);
			builtinFunctions.Set("LEFT", LeftFunction);
			builtinFunctions.Set("RIGHT", RightFunction);
			builtinFunctions.Set("CHAR", CharFunction);
			builtinFunctions.Set("CLEAN", CleanFunction);
			builtinFunctions.Set("CONCATENATE", ConcatenateFunction);
			builtinFunctions.Set("EXACT", ExactFunction);
			builtinFunctions.Set("LEN", LenFunction);
			builtinFunctions.Set("LOWER", LowerFunction);
			builtinFunctions.Set("UPPER", UpperFunction);
			builtinFunctions.Set("REPLACE", ReplaceFunction);
			builtinFunctions.Set("FIND", FindFunction);
			builtinFunctions.Set("PROPER", ProperFunction);
			builtinFunctions.Set("REPT", ReptFunction);
			builtinFunctions.Set("SUBSTITUTE", SubstituteFunction);
			builtinFunctions.Set("T", TFunction);
			builtinFunctions.Set("VALUE", ValueFunction);
			builtinFunctions.Set("FIXED", FixedFunction);
			builtinFunctions.Set("DOLLAR", DollarFunction);
			builtinFunctions.Set("CODE", CodeFunction);
			builtinFunctions.Set("SEARCH", SearchFunction);
		}

		/// <summary>
		/// Upper-cases the name, so "vlookup" finds VLOOKUP. Built-ins are checked first and take
		/// priority over custom entries of the same name. With a context set, any name still
		/// unknown gets a new CustomFunction on each call; without one the result is null. A null
		/// name throws at ToUpper.
		/// </summary>
		public FunctionBase GetFunction(string name) {
			string key = name.ToUpper();
			FunctionBase function = builtinFunctions.Get(key);
			if (function == null) {
				function = customFunctions.Get(key);
			}

			if (function == null && context != null) {
				// The CustomFunction keeps the caller's original casing, not the upper-cased key.
				function = new CustomFunction(context);
				((CustomFunction)function).SetFunctionName(name);
			}

			return function;
		}

		public ISheetLocator GetContext() => context;

		/// <summary>
		/// The context both enables the fallback and becomes the locator of each CustomFunction
		/// created afterwards; functions created earlier keep the locator they were given.
		/// </summary>
		public void SetContext(ISheetLocator value) => context = value;
	}

	/// <summary>
	/// Thin wrapper over Dictionary whose Get returns default(TValue) for a missing key instead of
	/// throwing, which FunctionRegistry relies on to detect unknown names.
	/// </summary>
	internal class LookupTable<TKey, TValue> {
		private System.Collections.Generic.Dictionary<TKey, TValue> items;

		public LookupTable() => items = new System.Collections.Generic.Dictionary<TKey, TValue>();

		public void Clear() => items.Clear();

		public void Remove(TKey key) => items.Remove(key);

		public bool ContainsKey(TKey key) => items.ContainsKey(key);

		public bool ContainsValue(TValue value) => items.ContainsValue(value);

		/// <summary>
		/// Adds or replaces; Put and MI route through here, so all three overwrite an existing key.
		/// </summary>
		public void Set(TKey key, TValue value) => items[key] = value;

		public void Put(TKey key, TValue value) => Set(key, value);

		public void MI(TKey key, TValue value) => Set(key, value);

		public TValue D(TKey key) => Get(key);

		/// <summary>
		/// For reference types, a missing key and a stored null both come back as null.
		/// </summary>
		public TValue Get(TKey key) {
			if (!ContainsKey(key)) {
				return default(TValue);
			}

			return items[key];
		}

		public int Count() => items.Count;

		/// <summary>
		/// Keys and Values hand out the dictionary's own collections, which reflect later changes.
		/// </summary>
		public System.Collections.Generic.ICollection<TKey> Keys() => items.Keys;

		public System.Collections.Generic.ICollection<TValue> Values() => items.Values;
	}

	/// <summary>
	/// Base of formula tokens, each reporting a symbol and a precedence. The parentheses and the
	/// argument separator are shared static instances, and IsOperand defaults to true and
	/// HasArguments to false unless a subclass overrides them.
	/// </summary>
	internal abstract class FormulaToken {
		public static FormulaToken OpenParen = new OpenParenToken();

		public static FormulaToken CloseParen = new CloseParenToken();

		public static FormulaToken Separator = new ArgumentSeparatorToken();

		public abstract string GetSymbol();

		public abstract int GetPrecedence();

		public virtual bool IsOperand() => true;

		public virtual bool HasArguments() => false;
	}

	/// <summary>
	/// Unary operators, which read their operand from operands[0]. The three shared instances below
	/// are the only ones created in this code.
	/// </summary>
	internal abstract class OperatorToken : FormulaToken {
		public static OperatorToken UnaryMinus = new UnaryMinusOperator();

		public static OperatorToken UnaryPlus = new UnaryPlusOperator();

		public static OperatorToken Percent = new PercentOperator();

		public abstract object Apply(object[] operands, bool coerce);
	}

	/// <summary>
	/// Binary and range operators held as numbered singletons; Invoke receives the evaluated
	/// operands.
	/// </summary>
	internal abstract class FunctionToken : FormulaToken {
		public static FunctionToken BuiltinOne = new ColonOperator();

		public static FunctionToken BuiltinTwo = new CommaOperator();

		public static FunctionToken BuiltinThree = new SpaceOperator();

		public static FunctionToken BuiltinFour = new AddOperator();

		public static FunctionToken BuiltinFive = new PowerOperator();

		public static FunctionToken BuiltinSix = new MultiplyOperator();

		public static FunctionToken BuiltinSeven = new DivideOperator();

		public static FunctionToken BuiltinEight = new SubtractOperator();

		public static FunctionToken BuiltinNine = new ConcatOperator();

		public static FunctionToken BuiltinTen = new EqualOperator();

		public static FunctionToken BuiltinEleven = new NotEqualOperator();

		public static FunctionToken BuiltinTwelve = new GreaterThanOperator();

		public static FunctionToken BuiltinThirteen = new LessThanOperator();

		public static FunctionToken BuiltinFourteen = new GreaterOrEqualOperator();

		public static FunctionToken BuiltinFifteen = new LessOrEqualOperator();

		public abstract object Invoke(object[] operands, bool coerce);
	}

	/// <summary>
	/// Precedence 0, shared with the parentheses, is below every operator precedence in this code.
	/// </summary>
	internal sealed class ArgumentSeparatorToken : FormulaToken {
		public override string GetSymbol() => ",";

		public override int GetPrecedence() => 0;
	}

	internal sealed class PercentOperator : OperatorToken {
		/// <summary>
		/// Converts the operand to a number and scales it by 0.01, so 50% yields 0.5; a failed
		/// conversion gives InvalidValue.
		/// </summary>
		public override object Apply(object[] operands, bool coerce) {
			double[] number = new double[1];
			if (FormulaHelpers.TryConvertToDouble(operands[0], number, coerce)) {
				return FormulaHelpers.ToValueOrError(number[0] * 0.01);
			}

			return ErrorValue.InvalidValue;
		}

		public override string GetSymbol() => "%";

		/// <summary>
		/// Precedence 5, one below the unary signs at 6.
		/// </summary>
		public override int GetPrecedence() => 5;
	}

	internal sealed class UnaryPlusOperator : OperatorToken {
		/// <summary>
		/// Returns the operand without converting it, so +"abc" stays text, unlike unary minus.
		/// </summary>
		public override object Apply(object[] operands, bool coerce) => operands[0];

		public override string GetSymbol() => "+";

		public override int GetPrecedence() => 6;
	}

	internal sealed class CloseParenToken : FormulaToken {
		public override string GetSymbol() => ")";

		public override int GetPrecedence() => 0;
	}

	internal sealed class OpenParenToken : FormulaToken {
		public override string GetSymbol() => "(";

		public override int GetPrecedence() => 0;
	}

	internal sealed class UnaryMinusOperator : OperatorToken {
		/// <summary>
		/// Negates by multiplying by -1.0 after conversion, and text that does not convert gives
		/// InvalidValue. Like the percent operator, the result goes through ToValueOrError.
		/// </summary>
		public override object Apply(object[] operands, bool coerce) {
			double[] number = new double[1];
			if (!FormulaHelpers.TryConvertToDouble(operands[0], number, coerce)) {
				return ErrorValue.InvalidValue;
			}

			return FormulaHelpers.ToValueOrError(number[0] * -1.0);
		}

		public override string GetSymbol() => "-";

		public override int GetPrecedence() => 6;
	}
}
