/*
 * Converts boxed cell values (numbers, booleans, text, DateTime, error objects) into doubles,
 * ints, dates, booleans or display text. It also maps dates to day serials in the 1900 or 1904
 * system and turns column letters into zero-based indices and back. The Try methods fill result[0]
 * of a caller's one-element array and return whether that value is usable; TryConvertToBoolFull
 * builds on TryConvertToDouble, which uses ExcelDate.ToSerial for dates. CriteriaFactory splits a
 * leading operator off a criteria value and picks one of four Criteria2 matchers, each testing
 * cells through a shared CriteriaOperator. QueryBase registers with a session and a parser and
 * forwards their events to its hooks.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SharePointConnector
{
    /// <summary>
    ///  Error value of a cell.
    /// </summary>

    internal sealed class ErrorValue
    {

        /// <summary>
        /// Instances are created only by the static fields below, so each error kind is a single
        /// object. ErrorCriteria can therefore compare cells to these fields by reference and rely
        /// on the code stored here.
        /// </summary>
        private ErrorValue ( int code , String text )
        {
            this.code = code;
            this.text = text;
        }


        /// <summary>
        /// The numeric code is what ErrorCriteria compares. A criteria built from #N/A holds 42,
        /// and a #REF! cell, 23, gives the difference 23 − 42 = −19, which is handed to
        /// CriteriaOperator.CompareNumber.
        /// </summary>
        public int GetCode ( )
        {
            return this.code;
        }

        public String GetText ( )
        {
            return this.text;
        }

        /// <summary>
        ///  Finds the error value for the given text.
        /// </summary>

        public static ErrorValue Parse ( String value )
        {
            // Null, empty text and text not starting with '#' return null rather than an
            // ErrorValue, so Empty, whose text is empty, can never come back from this method.
            if ( value == null || value.Length == 0 )
            {
                return null;
            }

            if ( value [ 0 ] != '#' )
            {
                return null;
            }

            // Upper-casing with the current culture lets #n/a or #div/0! match the stored
            // upper-case texts. Each comparison below is an exact whole-string match, so #N/A
            // followed by a space returns null; because the texts are all distinct, the order of
            // the tests does not change the result.
            value = value.ToUpper ( );
            if ( DivideByZero.GetText ( ).Equals ( value ) )
            {
                return DivideByZero;
            }

            if ( NotAvailable.GetText ( ).Equals ( value ) )
            {
                return NotAvailable;
            }

            if ( InvalidName.GetText ( ).Equals ( value ) )
            {
                return InvalidName;
            }

            if ( NullIntersection.GetText ( ).Equals ( value ) )
            {
                return NullIntersection;
            }

            if ( InvalidNumber.GetText ( ).Equals ( value ) )
            {
                return InvalidNumber;
            }

            if ( InvalidReference.GetText ( ).Equals ( value ) )
            {
                return InvalidReference;
            }

            if ( InvalidValue.GetText ( ).Equals ( value ) )
            {
                return InvalidValue;
            }

            if ( CircularReference.GetText ( ).Equals ( value ) )
            {
                return CircularReference;
            }

            // Any other text starting with '#' falls through to null.
            return null;
        }

        /// <summary>
        /// These fields are the only instances. ErrorCriteria compares their codes as plain
        /// integers, so the relative order of the codes decides the outcome of '&lt;' and '&gt;'
        /// criteria over error cells.
        /// </summary>
        public static ErrorValue DivideByZero = new ErrorValue ( 7 , "#DIV/0!" );

        public static ErrorValue NotAvailable = new ErrorValue ( 42 , "#N/A" );

        public static ErrorValue InvalidName = new ErrorValue ( 29 , "#NAME?" );

        public static ErrorValue NullIntersection = new ErrorValue ( 0 , "#NULL!" );

        public static ErrorValue InvalidNumber = new ErrorValue ( 36 , "#NUM!" );

        public static ErrorValue InvalidReference = new ErrorValue ( 23 , "#REF!" );

        public static ErrorValue InvalidValue = new ErrorValue ( 15 , "#VALUE!" );

        /// <summary>
        /// CircularReference and Empty carry negative codes, and ErrorCriteria.Matches excludes
        /// both from every comparison. FindErrorPrefix does not look for CircularReference.
        /// </summary>
        public static ErrorValue CircularReference = new ErrorValue ( -1 , "#CIRCULARREF!" );

        /// <summary>
        /// Internal sentinel with empty text; ToDisplayString renders it as empty text.
        /// </summary>
        internal static ErrorValue Empty = new ErrorValue ( -2 , "" );

        private int code;

        private String text = "";
    }


    /// <summary>
    ///  Exception raised while handling a formula.
    /// </summary>

    internal class FormulaException : Exception
    {

        /// <summary>
        /// The code is kept apart from the message so that callers can read it with GetErrorCode.
        /// FormulaHelpers raises this exception with 508 for sheet-name and parse failures.
        /// </summary>
        public FormulaException ( int code , String message ) : base ( message )
        {
            this.code = code;
        }


        /// <summary>
        /// Gives the same text as Exception.Message, exposed as a method.
        /// </summary>
        public String GetMessage ( )
        {
            return Message;
        }

        public int GetErrorCode ( )
        {
            return code;
        }

        private int code;
    }


    /// <summary>
    ///  Helpers for parsing formulas and converting cell values.
    /// </summary>

    internal sealed class FormulaHelpers
    {

        /// <summary>
        /// Private constructor: FormulaHelpers has only static members and is never instantiated.
        /// </summary>
        private FormulaHelpers ( )
        {
        }


        public static bool IsWhitespaceChar ( char c )
        {
            return char.IsWhiteSpace ( c );
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only '0' to '9', so IsNumberText and
        /// IsValidName accept those digits as well.
        /// </summary>
        public static bool IsDigitChar ( char c )
        {
            return char.IsDigit ( c );
        }

        public static bool IsLetterChar ( char c )
        {
            return char.IsLetter ( c );
        }

        /// <summary>
        /// Uses the same char.IsWhiteSpace test as IsWhitespaceChar, so the two always give the
        /// same answer.
        /// </summary>
        public static bool IsSpaceChar ( char c )
        {
            return char.IsWhiteSpace ( c );
        }

        /// <summary>
        ///  Checks whether the text is written as a number.
        /// </summary>

        public static bool IsNumberText ( String text )
        {
            // Scans an optional sign, digits, an optional '.', digits, and then an optional
            // upper-case 'E' with its own sign and digits. The text counts as a number only if the
            // scan consumes every character. Example: -1.5E+3 ends with pos 7, equal to Length, so
            // true; 1e3 stops at the lower-case 'e' with pos 1, so false.
            if ( text == null || text.Length == 0 )
            {
                return false;
            }

            int pos = 0;
            if ( pos < text.Length && ( text [ pos ] == '+' || text [ pos ] == '-' ) )
            {
                pos++;
            }

            // A lone sign such as + is rejected here, before the digit loops run.
            if ( pos == text.Length )
            {
                return false;
            }

            while ( pos < text.Length && IsDigitChar ( text [ pos ] ) )
            {
                pos++;
            }

            if ( pos < text.Length && text [ pos ] == '.' )
            {
                pos++;
            }

            while ( pos < text.Length && IsDigitChar ( text [ pos ] ) )
            {
                pos++;
            }

            // The pos > 0 test keeps a leading 'E' from being taken as an exponent: E5 leaves pos
            // at 0, the last loop is skipped as well, and the method returns false.
            if ( pos > 0 && pos < text.Length && text [ pos ] == 'E' )
            {
                pos++;
                if ( pos < text.Length && ( text [ pos ] == '+' || text [ pos ] == '-' ) )
                {
                    pos++;
                }
            }

            while ( pos > 0 && pos < text.Length && IsDigitChar ( text [ pos ] ) )
            {
                pos++;
            }

            return pos == text.Length;
        }

        /// <summary>
        /// Lists the boxed CLR numeric types plus DateTime. char and bool are not counted, although
        /// TryConvertToDoubleFull does convert them.
        /// </summary>
        public static bool IsNumericType ( Object value )
        {
            return value is double || value is float || value is short || value is int || value is byte || value is long ||
                   value is DateTime || value is decimal || value is sbyte || value is uint || value is ushort || value is ulong;
        }

        /// <summary>
        ///  Checks whether the text is enclosed in double quotes.
        /// </summary>

        public static bool IsQuotedText ( String text )
        {
            // Returns true only for text of at least two characters that starts and ends with a
            // double quote and whose inner quotes are all doubled.
            if ( text == null || text.Length == 0 )
            {
                return false;
            }

            if ( text.Length < 2 || !text.StartsWith ( "\"" ) || !text.EndsWith ( "\"" ) )
            {
                return false;
            }

            // Scans only the characters between the outer quotes. A quote must be followed by
            // another quote, and the loop then skips that pair.
            for ( int i = 1 ; i < text.Length - 1 ; i++ )
            {
                if ( text [ i ] == '"' )
                {
                    // The i + 2 < Length check stops the closing quote from being used as the
                    // second half of a pair. For the six characters ["a""b"], the pair at 2–3 is
                    // skipped and the result is true. For the four characters ["a""], the quote at
                    // index 2 has i + 2 = 4, which is not below 4, so the result is false.
                    if ( i + 2 < text.Length && text [ i + 1 ] == '"' )
                    {
                        i += 1;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///  Removes the single quotes around a sheet name.
        /// </summary>

        public static String UnquoteSheetName ( String name )
        {
            // Null is passed back unchanged. A name with no quotes at all is copied as it is, so
            // Sheet1 stays Sheet1.
            if ( name == null )
            {
                return name;
            }

            TextBuffer buffer = new TextBuffer ( );
            char [ ] chars = name.ToCharArray ( );
            // quoted is set by a leading quote and cleared by the final one. pendingQuote records
            // a quote inside the name that must be followed by a second quote, and the pair stands
            // for one literal quote.
            bool pendingQuote = false;
            bool quoted = false;
            for ( int i = 0 ; i < chars.Length ; i++ )
            {
                char c = chars [ i ];
                if ( c == '\'' )
                {
                    // A quote at index 0 is tested before the last-index case. A name made of a
                    // single quote therefore only opens quoting and then fails the check after the
                    // loop.
                    if ( i == 0 )
                    {
                        quoted = true;
                    }
                    else if ( i == chars.Length - 1 )
                    {
                        if ( quoted )
                        {
                            quoted = false;
                        }
                        else
                        {
                            throw new FormulaException ( 508 , "Invalid Name \"{0}\". The sheet name does not start with \"'\"." );
                        }
                    }
                    else
                    {
                        // An inner quote is legal only inside a quoted name; It's without
                        // surrounding quotes throws here.
                        if ( !quoted )
                        {
                            throw new FormulaException ( 508 , "Invalid Name \"{0}\". The sheet name should quota with \"'\"." );
                        }

                        // Example: for 'It''s', the quote at index 3 sets pendingQuote, and the
                        // quote at index 4 appends a single quote and clears the flag, giving
                        // It's.
                        if ( pendingQuote )
                        {
                            buffer.Append ( c );
                            pendingQuote = false;
                        }
                        else
                        {
                            pendingQuote = true;
                        }
                    }
                }
                else
                {
                    // A quote that is not doubled before an ordinary character, as in 'It's',
                    // throws here.
                    if ( pendingQuote )
                    {
                        throw new FormulaException ( 508 , "Invalid Name \"{0}\". The sheet name should use \"''\" instead of \"'\"." );
                    }

                    buffer.Append ( c );
                }
            }

            // If quoting is still on after the loop, the opening quote was never closed, as in
            // 'abc.
            if ( quoted )
            {
                throw new FormulaException ( 508 , "Invalid Name \"{0}\". The sheet name does not end with \"'\"." );
            }

            return buffer.ToString ( );
        }

        /// <summary>
        /// Most permissive form: null counts as 0, and text, date text, DateTime and bool are all
        /// accepted.
        /// </summary>
        public static bool TryConvertToDouble ( Object value , double [ ] result , bool date1904 )
        {
            return TryConvertToDoubleFull ( value , result , date1904 , true , true , true , true , true );
        }

        /// <summary>
        ///  Converts a cell value to a number.
        /// </summary>

        public static bool TryConvertToDoubleFull ( Object value , double [ ] result , bool date1904 , bool nullAsZero , bool allowText , bool allowDateText , bool allowDate , bool allowBool )
        {
            // The result goes into result[0], so callers pass a one-element array as an output
            // slot; the return value says whether the slot holds a usable number. When nullAsZero
            // is false, null misses every test below and the method returns false.
            if ( value == null && nullAsZero )
            {
                result [ 0 ] = 0;
                return true;
            }

            if ( value is double )
            {
                result [ 0 ] = ( double ) value;
                return true;
            }

            if ( value is float )
            {
                result [ 0 ] = ( float ) value;
                return true;
            }

            if ( value is short )
            {
                result [ 0 ] = ( short ) value;
                return true;
            }

            if ( value is int )
            {
                result [ 0 ] = ( int ) value;
                return true;
            }

            if ( value is byte )
            {
                result [ 0 ] = ( byte ) value;
                return true;
            }

            // A char converts to its UTF-16 code, so 'A' gives 65.
            if ( value is char )
            {
                result [ 0 ] = ( char ) value;
                return true;
            }

            if ( value is long )
            {
                result [ 0 ] = ( long ) value;
                return true;
            }

            // With allowBool off, a bool goes on to the else branch, matches none of its types and
            // ends in false.
            if ( value is bool && allowBool )
            {
                result [ 0 ] = ( bool ) value ? 1 : 0;
                return true;
            }

            // Text is tried first as a number and then, if allowDateText is set, as a date, both
            // through SpreadsheetHelpers. Text that neither parser takes returns false without
            // reaching the else branch. When allowText is false, a string drops into the else
            // branch and also ends in false.
            if ( value is String && allowText )
            {
                String text = ( String ) value;
                if ( allowText && SpreadsheetHelpers.TryParseDouble ( text , result ) )
                {
                    return true;
                }

                if ( allowDateText && SpreadsheetHelpers.TryParseDateValue ( text , result , date1904 ) )
                {
                    return true;
                }
            }
            else
            {
                if ( value is DateTime && allowDate )
                {
                    // ToSerial gives -1 for dates outside the serial range. That -1 is written to
                    // result[0], but the method reports false.
                    result [ 0 ] = ExcelDate.ToSerial ( ( DateTime ) value , date1904 );
                    return !( result [ 0 ] == -1 );
                }

                if ( value is decimal )
                {
                    // decimal is converted explicitly to double, which can round values with more
                    // significant digits than a double holds.
                    result [ 0 ] = ( double ) ( decimal ) value;
                    return true;
                }

                if ( value is sbyte )
                {
                    result [ 0 ] = ( sbyte ) value;
                    return true;
                }

                if ( value is uint )
                {
                    result [ 0 ] = ( uint ) value;
                    return true;
                }

                if ( value is ushort )
                {
                    result [ 0 ] = ( ushort ) value;
                    return true;
                }

                if ( value is ulong )
                {
                    result [ 0 ] = ( ulong ) value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///  Converts a cell value to an integer.
        /// </summary>

        public static bool TryConvertToInt ( Object value , int [ ] result , bool date1904 )
        {
            // Unlike TryConvertToDoubleFull, this method takes no flags: null becomes 0, bool
            // becomes 1 or 0, and every numeric type is cast to int.
            if ( value == null )
            {
                result [ 0 ] = 0;
                return true;
            }

            if ( value is double )
            {
                // Casting a double truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                result [ 0 ] = ( int ) ( double ) value;
                return true;
            }

            if ( value is float )
            {
                result [ 0 ] = ( int ) ( float ) value;
                return true;
            }

            if ( value is short )
            {
                result [ 0 ] = ( short ) value;
                return true;
            }

            if ( value is int )
            {
                result [ 0 ] = ( int ) value;
                return true;
            }

            if ( value is byte )
            {
                result [ 0 ] = ( byte ) value;
                return true;
            }

            if ( value is char )
            {
                result [ 0 ] = ( char ) value;
                return true;
            }

            if ( value is long )
            {
                result [ 0 ] = ( int ) ( long ) value;
                return true;
            }

            if ( value is bool )
            {
                result [ 0 ] = ( bool ) value ? 1 : 0;
                return true;
            }

            if ( value is String )
            {
                try
                {
                    // Parses with NumberStyles.Any under the current culture. Any exception from
                    // int.Parse, whether for bad format or an out-of-range value, turns into
                    // false.
                    result [ 0 ] = int.Parse ( ( String ) value , NumberStyles.Any );
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            // A DateTime becomes its truncated serial. A serial of -1 from ToSerial skips the
            // assignment and falls through to the final false. Example: noon on 2 March 1900 in
            // the 1900 system has serial 62.5 and yields 62.
            if ( value is DateTime )
            {
                double serial = ExcelDate.ToSerial ( ( DateTime ) value , date1904 );
                if ( serial != -1 )
                {
                    result [ 0 ] = ( int ) serial;
                    return true;
                }
            }
            else
            {
                if ( value is decimal )
                {
                    result [ 0 ] = ( int ) ( decimal ) value;
                    return true;
                }

                if ( value is sbyte )
                {
                    result [ 0 ] = ( sbyte ) value;
                    return true;
                }

                if ( value is uint )
                {
                    result [ 0 ] = ( int ) ( uint ) value;
                    return true;
                }

                if ( value is ushort )
                {
                    result [ 0 ] = ( ushort ) value;
                    return true;
                }

                if ( value is ulong )
                {
                    result [ 0 ] = ( int ) ( ulong ) value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///  Converts a cell value to a date.
        /// </summary>

        public static bool TryConvertToDate ( Object value , DateTime [ ] result , bool date1904 , bool nullAsZero )
        {
            // With nullAsZero set, null is treated as serial 0 and converted like any other
            // number; without it, null fails.
            if ( value == null )
            {
                if ( !nullAsZero )
                {
                    return false;
                }

                value = 0d;
            }

            // Every numeric type, and bool as 1 or 0, goes through ToDateValue. ToDateValue turns
            // the serial into a DateTime and reports false if that conversion throws.
            if ( value is double )
            {
                return ToDateValue ( ( double ) value , result , date1904 );
            }

            if ( value is float )
            {
                return ToDateValue ( ( float ) value , result , date1904 );
            }

            if ( value is short )
            {
                return ToDateValue ( ( short ) value , result , date1904 );
            }

            if ( value is int )
            {
                return ToDateValue ( ( int ) value , result , date1904 );
            }

            if ( value is byte )
            {
                return ToDateValue ( ( byte ) value , result , date1904 );
            }

            if ( value is char )
            {
                return ToDateValue ( ( char ) value , result , date1904 );
            }

            if ( value is long )
            {
                return ToDateValue ( ( long ) value , result , date1904 );
            }

            if ( value is bool )
            {
                return ToDateValue ( ( bool ) value ? 1 : 0 , result , date1904 );
            }

            if ( value is String )
            {
                try
                {
                    // Text is parsed with DateTime.Parse in the current culture, not as a serial,
                    // so a number written as text is not read as a day count here.
                    result [ 0 ] = DateTime.Parse ( ( String ) value , CultureInfo.CurrentCulture );
                    return true;
                }
                catch ( Exception )
                {
                    return false;
                }
            }

            // A DateTime is returned unchanged, so date1904 has no effect on it.
            if ( value is DateTime )
            {
                result [ 0 ] = ( DateTime ) value;
                return true;
            }

            if ( value is decimal )
            {
                return ToDateValue ( ( double ) ( decimal ) value , result , date1904 );
            }

            if ( value is sbyte )
            {
                return ToDateValue ( ( sbyte ) value , result , date1904 );
            }

            if ( value is uint )
            {
                return ToDateValue ( ( uint ) value , result , date1904 );
            }

            if ( value is ushort )
            {
                return ToDateValue ( ( ushort ) value , result , date1904 );
            }

            if ( value is ulong )
            {
                return ToDateValue ( ( ulong ) value , result , date1904 );
            }

            return false;
        }

        /// <summary>
        /// Strict defaults: null is rejected, while numbers, dates and text are allowed.
        /// </summary>
        public static bool TryConvertToBool ( Object value , bool [ ] result , bool date1904 )
        {
            return TryConvertToBoolFull ( value , result , date1904 , true , true , true , true );
        }

        /// <summary>
        ///  Converts a cell value to a logical value.
        /// </summary>

        public static bool TryConvertToBoolFull ( Object value , bool [ ] result , bool date1904 , bool nullIsInvalid , bool allowNumber , bool allowDate , bool allowText )
        {
            // With nullIsInvalid false and allowNumber true, null reaches TryConvertToDouble,
            // which maps it to 0, so the result is false.
            if ( value == null && nullIsInvalid )
            {
                return false;
            }

            if ( value is bool )
            {
                result [ 0 ] = ( bool ) value;
                return true;
            }

            // Any value that TryConvertToDouble accepts, including numeric text and DateTime, is
            // replaced by its double, and a nonzero double gives true: 2.5 gives true and 0 gives
            // false. The per-type branches that follow test the value after that replacement.
            if ( allowNumber )
            {
                double [ ] number = new double [ 1 ];
                if ( TryConvertToDouble ( value , number , date1904 ) )
                {
                    value = number [ 0 ];
                }

                if ( value is double )
                {
                    result [ 0 ] = !( ( double ) value == 0 );
                    return true;
                }

                if ( value is float )
                {
                    result [ 0 ] = !( ( float ) value == 0 );
                    return true;
                }

                if ( value is short )
                {
                    result [ 0 ] = !( ( short ) value == 0 );
                    return true;
                }

                if ( value is int )
                {
                    result [ 0 ] = !( ( int ) value == 0 );
                    return true;
                }

                if ( value is byte )
                {
                    result [ 0 ] = !( ( byte ) value == 0 );
                    return true;
                }

                if ( value is char )
                {
                    result [ 0 ] = !( ( char ) value == 0 );
                    return true;
                }

                if ( value is long )
                {
                    result [ 0 ] = !( ( long ) value == 0 );
                    return true;
                }

                if ( value is decimal )
                {
                    result [ 0 ] = ( decimal ) value != decimal.Zero;
                    return true;
                }

                if ( value is sbyte )
                {
                    result [ 0 ] = ( sbyte ) value != 0;
                    return true;
                }

                if ( value is uint )
                {
                    result [ 0 ] = ( uint ) value != 0u;
                    return true;
                }

                if ( value is ushort )
                {
                    result [ 0 ] = ( ushort ) value != 0;
                    return true;
                }

                if ( value is ulong )
                {
                    result [ 0 ] = ( ulong ) value != 0ul;
                    return true;
                }
            }

            // Only the words true and false, in any letter case, are accepted. The switch on the
            // first letter avoids lower-casing texts that cannot match, and any other string ends
            // the method with false.
            if ( value is String && allowText )
            {
                String text = ( String ) value;
                if ( text.Length > 0 )
                {
                    switch ( text [ 0 ] )
                    {
                        case 'T':
                        case 't':
                            if ( text.ToLower ( ).Equals ( "true" ) )
                            {
                                result [ 0 ] = true;
                                return true;
                            }

                            break;
                        case 'F':
                        case 'f':
                            if ( text.ToLower ( ).Equals ( "false" ) )
                            {
                                result [ 0 ] = false;
                                return true;
                            }

                            break;
                    }
                }

                return false;
            }

            // Reached for a DateTime when allowNumber is off. The serial decides, with any nonzero
            // serial giving true, and an out-of-range serial of -1 gives false.
            if ( value is DateTime && allowDate )
            {
                double serial = ExcelDate.ToSerial ( ( DateTime ) value , date1904 );
                if ( serial != -1 )
                {
                    result [ 0 ] = !( serial == 0 );
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Wraps ExcelDate.ToDateTime and turns any exception it throws into a false return. In
        /// that case result[0] is left unchanged, because the assignment never happens.
        /// </summary>
        private static bool ToDateValue ( double serial , DateTime [ ] result , bool date1904 )
        {
            bool success = true;
            try
            {
                result [ 0 ] = ExcelDate.ToDateTime ( serial , date1904 );
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        ///  Returns the text shown for a cell value.
        /// </summary>

        public static String ToDisplayString ( Object value )
        {
            // Null shows as empty text, booleans as upper-case TRUE or FALSE, and error values by
            // their error text. Everything else uses its own ToString, so the text of a double
            // depends on the current culture.
            if ( value == null )
            {
                return "";
            }

            if ( value is bool )
            {
                if ( !( bool ) value )
                {
                    return "FALSE";
                }

                return "TRUE";
            }

            if ( value is ErrorValue )
            {
                return ( ( ErrorValue ) value ).GetText ( );
            }

            return value.ToString ( );
        }

        /// <summary>
        ///  Returns the symbol of the function or operator the text starts with.
        /// </summary>

        public static String FindPrefix ( String text )
        {
            // Tests the symbols in a fixed order and returns the first one the text starts with.
            // Where one symbol is a prefix of another, the one tested earlier therefore wins. No
            // match gives empty text, and null text throws.
            if ( text.StartsWith ( FunctionToken.BuiltinEleven.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinEleven.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinFourteen.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinFourteen.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinFifteen.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinFifteen.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinFive.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinFive.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinFour.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinFour.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinEight.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinEight.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinSix.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinSix.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinSeven.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinSeven.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinNine.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinNine.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinTen.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinTen.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinThirteen.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinThirteen.GetSymbol ( );
            }

            if ( text.StartsWith ( FunctionToken.BuiltinTwelve.GetSymbol ( ) ) )
            {
                return FunctionToken.BuiltinTwelve.GetSymbol ( );
            }

            if ( text.StartsWith ( OperatorToken.Percent.GetSymbol ( ) ) )
            {
                return OperatorToken.Percent.GetSymbol ( );
            }

            return "";
        }

        /// <summary>
        ///  Finds the token of the given kind with the given symbol.
        /// </summary>

        public static FormulaToken FindToken ( String symbol , int kind )
        {
            // kind selects the token group: 1 looks only at the two unary operators, 2 only at
            // Percent, and 3 at the function tokens. Any other kind, or an unknown symbol, returns
            // null. Matching is exact and case-sensitive.
            if ( kind == 1 )
            {
                if ( symbol.Equals ( OperatorToken.UnaryMinus.GetSymbol ( ) ) )
                {
                    return OperatorToken.UnaryMinus;
                }

                if ( symbol.Equals ( OperatorToken.UnaryPlus.GetSymbol ( ) ) )
                {
                    return OperatorToken.UnaryPlus;
                }
            }

            if ( kind == 2 && symbol.Equals ( OperatorToken.Percent.GetSymbol ( ) ) )
            {
                return OperatorToken.Percent;
            }

            if ( kind == 3 )
            {
                if ( symbol.Equals ( FunctionToken.BuiltinOne.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinOne;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinThree.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinThree;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinTwo.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinTwo;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinFive.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinFive;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinSix.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinSix;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinSeven.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinSeven;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinFour.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinFour;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinEight.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinEight;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinNine.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinNine;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinTen.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinTen;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinEleven.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinEleven;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinTwelve.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinTwelve;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinFourteen.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinFourteen;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinThirteen.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinThirteen;
                }

                if ( symbol.Equals ( FunctionToken.BuiltinFifteen.GetSymbol ( ) ) )
                {
                    return FunctionToken.BuiltinFifteen;
                }
            }

            return null;
        }

        /// <summary>
        ///  Reports a formula that could not be parsed.
        /// </summary>

        public static ExpressionNode ReportParseError ( bool throwOnError , int errorKind , String reason , String formula , CalcContext context )
        {
            // Builds one message that serves both the context log and the exception, so both show
            // the same formula text and reason.
            String message = "Failed to parse the formula [" + formula + "]. " + reason;
            if ( context != null )
            {
                // Skipped when no context is given. The message is followed by CR LF before it is
                // passed to context.j.
                context.j ( "Parsing Exception: " + message + "\r\n" );
            }

            // With throwOnError set, the caller never gets a node back; otherwise it receives
            // ExpressionNode.NullRef and can test for it.
            if ( throwOnError )
            {
                throw new FormulaException ( 508 , message );
            }

            return ExpressionNode.NullRef;
        }

        public static bool IsValidName ( String name )
        {
            // Null throws here. A valid name starts with a letter or '_' and continues with
            // letters, digits, '_' or '.'. So _total.1 is valid, while 1st and empty text are not.
            if ( name.Length <= 0 )
            {
                return false;
            }

            char c = name [ 0 ];
            if ( !IsLetterChar ( c ) && c != '_' )
            {
                return false;
            }

            for ( int i = 1 ; i < name.Length ; i++ )
            {
                c = name [ i ];
                if ( !IsLetterChar ( c ) && !IsDigitChar ( c ) && c != '_' && c != '.' )
                {
                    return false;
                }
            }

            return true;
        }

        public static int ColumnLettersToIndex ( String letters )
        {
            // Reads the letters as a base-26 number whose digits run from A = 1 to Z = 26, then
            // subtracts one to get a zero-based index. Example: AA gives 0×26+1 = 1, then 1×26+1 =
            // 27, minus one is 26; A gives 0 and Z gives 25. Only upper-case A–Z are expected, and
            // no check is made; empty text gives -1.
            int index = 0;
            for ( int i = 0 ; i < letters.Length ; i++ )
            {
                index = index * 26 + letters [ i ] - 'A' + 1;
            }

            index--;
            return index;
        }

        public static String IndexToColumnLetters ( int index )
        {
            TextBuffer buffer = new TextBuffer ( );
            // Converts back to the one-based value and peels off base-26 digits, treating a
            // remainder of 0 as Z. Example: index 26 becomes 27; digit 1 gives A and leaves
            // (27−1)/26 = 1, which gives A again, so AA. Index 25 becomes 26; the remainder 0 is
            // taken as 26, Z, leaving 0.
            index++;
            while ( index > 0 )
            {
                int digit = index % 26;
                digit = digit == 0 ? 26 : digit;
                index = ( index - digit ) / 26;
                // Each new letter is inserted at the front because digits come out lowest first.
                // An index below 0 skips the loop and yields empty text.
                buffer.Insert ( 0 , ( ( char ) ( 'A' + digit - 1 ) ).ToString ( ) );
            }

            return buffer.ToString ( );
        }

        public static String FindErrorPrefix ( String text )
        {
            // Uses the same first-match scan as FindPrefix, over the error texts.
            // CircularReference is not among them, and no match gives empty text. Letter case
            // matters here, unlike in ErrorValue.Parse.
            if ( text.StartsWith ( ErrorValue.DivideByZero.GetText ( ) ) )
            {
                return ErrorValue.DivideByZero.GetText ( );
            }

            if ( text.StartsWith ( ErrorValue.NotAvailable.GetText ( ) ) )
            {
                return ErrorValue.NotAvailable.GetText ( );
            }

            if ( text.StartsWith ( ErrorValue.InvalidName.GetText ( ) ) )
            {
                return ErrorValue.InvalidName.GetText ( );
            }

            if ( text.StartsWith ( ErrorValue.NullIntersection.GetText ( ) ) )
            {
                return ErrorValue.NullIntersection.GetText ( );
            }

            if ( text.StartsWith ( ErrorValue.InvalidNumber.GetText ( ) ) )
            {
                return ErrorValue.InvalidNumber.GetText ( );
            }

            if ( text.StartsWith ( ErrorValue.InvalidReference.GetText ( ) ) )
            {
                return ErrorValue.InvalidReference.GetText ( );
            }

            if ( text.StartsWith ( ErrorValue.InvalidValue.GetText ( ) ) )
            {
                return ErrorValue.InvalidValue.GetText ( );
            }

            return "";
        }

        public static Object ToValueOrError ( double value )
        {
            // NaN and either infinity become the #NUM! error object. Other values come back boxed
            // as double, so callers get either a double or an ErrorValue.
            if ( double.IsNaN ( value ) || double.IsInfinity ( value ) )
            {
                return ErrorValue.InvalidNumber;
            }

            return value;
        }

        public static bool IsEmptyText ( String text )
        {
            return text == null || text.Length == 0;
        }
    }


    /// <summary>
    ///  Date helper working with spreadsheet date serials.
    /// </summary>

    internal sealed class ExcelDate
    {

        /// <summary>
        /// Private: the only instances are Instance and the temporary helper that ToSerial creates.
        /// Each uses the invariant culture's calendar for week-of-year and month-length queries.
        /// </summary>
        private ExcelDate ( )
        {
            calendar = CultureInfo.InvariantCulture.Calendar;
        }


        /// <summary>
        /// The instance methods read or change the single date field, so SetDate or SetDateTime
        /// must be called first; before that the field holds default(DateTime).
        /// </summary>
        public int GetYear ( )
        {
            return this.date.Year;
        }

        public int GetDay ( )
        {
            return this.date.Day;
        }

        public int GetMonth ( )
        {
            return this.date.Month;
        }

        /// <summary>
        /// rule and firstDayOfWeek are cast straight to CalendarWeekRule and DayOfWeek.
        /// firstDayOfWeek therefore uses 0 for Sunday through 6 for Saturday.
        /// </summary>
        public int GetWeekOfYear ( int rule , int firstDayOfWeek )
        {
            return calendar.GetWeekOfYear ( this.date , ( CalendarWeekRule ) rule , ( DayOfWeek ) firstDayOfWeek );
        }

        /// <summary>
        /// Shifts DayOfWeek by one, so Sunday is 1 and Saturday is 7.
        /// </summary>
        public int GetDayOfWeek ( )
        {
            return ( int ) this.date.DayOfWeek + 1;
        }

        public DateTime SetDate ( DateTime value )
        {
            this.date = value;
            return this.date;
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for an invalid date such as
        /// 30 February.
        /// </summary>
        public DateTime SetDateTime ( int year , int month , int day , int hour , int minute , int second )
        {
            this.date = new DateTime ( year , month , day , hour , minute , second );
            return this.date;
        }

        public void AddMonths ( int months )
        {
            this.date = this.date.AddMonths ( months );
        }

        public void AddDays ( int days )
        {
            this.date = this.date.AddDays ( days );
        }

        /// <summary>
        /// A day is 864,000,000,000 ticks of 100 nanoseconds, so the remainder is the time of day:
        /// noon gives 432,000,000,000.
        /// </summary>
        public long GetTimeTicks ( )
        {
            return ToTicks ( this.GetDate ( ) ) % 864000000000L;
        }

        public long GetTicks ( )
        {
            return ToTicks ( this.GetDate ( ) );
        }

        public DateTime GetDate ( )
        {
            return this.date;
        }

        /// <summary>
        /// Subtracting the time-of-day ticks leaves midnight of the same date.
        /// </summary>
        public DateTime GetDateOnly ( )
        {
            return FromTicks ( this.GetTicks ( ) - this.GetTimeTicks ( ) );
        }

        public static DateTime GetCurrentDateTime ( )
        {
            return DateTime.Now;
        }

        public int GetDaysInMonth ( )
        {
            return calendar.GetDaysInMonth ( this.date.Year , this.date.Month );
        }

        /// <summary>
        ///  Converts a date serial to a date.
        /// </summary>

        public static DateTime ToDateTime ( double serial , bool date1904 )
        {
            // Serials beyond the upper limit clamp to DateTime.MaxValue before any shift is
            // applied.
            if ( serial > 2958465.99 )
            {
                return DateTime.MaxValue;
            }

            // A 1904-system serial is moved onto the 1900 scale by adding 1462 days, so 1904
            // serial 0 is handled as 1462.
            if ( date1904 )
            {
                serial += 1462;
            }

            // ToSerial maps 28 February 1900 to 59 and 1 March 1900 to 61, and never produces 60.
            // Here, serials below 60 are raised by one before SerialToDateTime, so 59 is passed as
            // 60 and 1 as 2.
            if ( serial < 60 )
            {
                serial++;
            }

            return SpreadsheetHelpers.SerialToDateTime ( serial );
        }

        /// <summary>
        ///  Converts a date to a date serial, or -1 when it is out of range.
        /// </summary>

        public static double ToSerial ( DateTime value , bool date1904 )
        {
            // Uses a fresh helper rather than Instance, so the date held by the shared Instance is
            // left untouched.
            ExcelDate helper = new ExcelDate ( );
            if ( date1904 )
            {
                // 1904 system: the serial is the fractional count of days since midnight of 1
                // January 1904. For example, 2 January 1904 at 06:00 gives 1.25, and earlier dates
                // give -1.
                long origin = ToTicks ( helper.SetDateTime ( 1904 , 1 , 1 , 0 , 0 , 0 ) );
                double days = TicksToDays ( ToTicks ( value ) - origin );
                if ( days < 0 )
                {
                    return -1;
                }

                return days;
            }

            // 1900 system: dates after midnight of 1 March 1900 count from 30 December 1899, and
            // earlier ones from 31 December 1899. Examples: 1 January 1900 gives 1, 28 February
            // 1900 gives 59, and 2 March 1900 gives 62.
            long leapDay = ToTicks ( helper.SetDateTime ( 1900 , 3 , 1 , 0 , 0 , 0 ) );
            long ticks = ToTicks ( value );
            double offset = TicksToDays ( ticks - leapDay );
            DateTime start;
            if ( offset > 0 )
            {
                start = helper.SetDateTime ( 1899 , 12 , 30 , 0 , 0 , 0 );
            }
            else
            {
                start = helper.SetDateTime ( 1899 , 12 , 31 , 0 , 0 , 0 );
            }

            // Dates later than 23:59:59 on 31 December 9999 give -1.
            offset = TicksToDays ( ToTicks ( helper.SetDateTime ( 9999 , 12 , 31 , 23 , 59 , 59 ) ) - ticks );
            if ( offset < 0 )
            {
                return -1;
            }

            // Dates before 31 December 1899 give a negative offset and return -1, so 31 December
            // 1899 itself is serial 0.
            offset = TicksToDays ( ticks - ToTicks ( start ) );
            if ( offset < 0 )
            {
                return -1;
            }

            double serial = offset;
            helper.SetDate ( value );
            // Midnight of 1 March 1900 counts from 31 December 1899 and gives 60; it is raised
            // here to 61, one below 2 March at 62.
            if ( helper.GetYear ( ) == 1900 && helper.GetMonth ( ) == 3 && helper.GetDay ( ) == 1 )
            {
                serial++;
            }

            return serial;
        }

        public static double TicksToDays ( long ticks )
        {
            // The factor is 1 / 864,000,000,000, the number of ticks per day, so 864,000,000,000
            // ticks give exactly one day.
            return ticks * 1.1574074074074074e-12;
        }

        private static long ToTicks ( DateTime value )
        {
            return value.Ticks;
        }

        private static DateTime FromTicks ( long ticks )
        {
            return new DateTime ( ticks );
        }

        /// <summary>
        /// Shared instance; its date is mutable state that every caller sees.
        /// </summary>
        public static ExcelDate Instance = new ExcelDate ( );

        private Calendar calendar;

        private DateTime date;
    }


    /// <summary>
    ///  Numeric helpers.
    /// </summary>

    internal sealed class MathHelper
    {

        public static bool AlmostEquals ( double x , double y )
        {
            // Exact equality returns true at once. Otherwise the gap must be below |x| / 2^48, a
            // tolerance scaled by x alone. Example: x = 3 allows a gap under about 1.07e-14, while
            // x = 0 allows none, so AlmostEquals(0, 1e-300) is false.
            if ( x == y )
            {
                return true;
            }

            return Math.Abs ( x - y ) < Math.Abs ( x ) / 2.81474976710656e+14;
        }

        public static double CeilingTolerant ( double value )
        {
            // Snaps values that sit just above an integer back down: 3.0000000000000004 has
            // ceiling 4 but is within tolerance of 3, so 3 is returned.
            double ceiling = Math.Ceiling ( value );
            if ( AlmostEquals ( value , ceiling - 1 ) )
            {
                return ceiling - 1;
            }

            return ceiling;
        }

        public static double FloorTolerant ( double value )
        {
            // The mirror case: 2.9999999999999996 has floor 2 but is within tolerance of 3, so 3
            // is returned.
            double floor = Math.Floor ( value );
            if ( AlmostEquals ( value , floor + 1 ) )
            {
                return floor + 1;
            }

            return floor;
        }

        public static double PowerOfTen ( int exponent )
        {
            // Exponents 0 to 15 read the exact table; negative or larger exponents use Math.Pow.
            if ( exponent >= 0 && exponent < PowersOfTen.Length )
            {
                return PowersOfTen [ exponent ];
            }

            return Math.Pow ( 10 , exponent );
        }

        public static int GreatestCommonDivisor ( int x , int y )
        {
            // Euclid's algorithm. Example: (12, 18) goes to (18, 12), then (12, 6), then (6, 0),
            // and returns 6. (0, y) returns y directly, and (x, 0) returns x.
            if ( x == 0 )
            {
                return y;
            }

            while ( y != 0 )
            {
                int previous = y;
                y = x % y;
                x = previous;
            }

            return x;
        }

        public static double Tanh ( double value )
        {
            // Computes (e^x − e^−x) / (e^x + e^−x) with two Math.Pow calls; value 0 gives (1 − 1)
            // / 2 = 0.
            double positive = Math.Pow ( 2.718281828459045 , value );
            double negative = Math.Pow ( 2.718281828459045 , -value );
            return ( positive - negative ) / ( positive + negative );
        }

        public static double SampleStdDev ( double [ ] values )
        {
            double result = double.NaN;
            // Needs at least two values; fewer, or null, gives NaN. The scaled sum is divided by
            // n(n − 1) and clamped at 0 before the square root is taken.
            if ( values != null && values.Length > 1 )
            {
                int count = values.Length;
                result = Math.Sqrt ( Math.Max ( 0 , ScaledSumOfSquares ( values ) / ( count * ( count - 1 ) ) ) );
            }

            return result;
        }

        public static double PopulationStdDev ( double [ ] values )
        {
            double result = double.NaN;
            // Also needs at least two values, although PopulationVariance accepts one; the divisor
            // here is n².
            if ( values != null && values.Length > 1 )
            {
                int count = values.Length;
                result = Math.Sqrt ( Math.Max ( 0 , ScaledSumOfSquares ( values ) / ( count * count ) ) );
            }

            return result;
        }

        public static double ScaledSumOfSquares ( double [ ] values )
        {
            double result = double.NaN;
            // Returns n·Σx² − (Σx)², which is n² times the population variance, or NaN for null or
            // empty input. Example: {1, 2, 3} gives 3·14 − 6² = 6, so the sample variance is 6 /
            // (3·2) = 1 and the population variance is 6 / 9 ≈ 0.667.
            if ( values != null && values.Length != 0 )
            {
                int count = values.Length;
                double sum = 0;
                double sumOfSquares = 0;
                for ( int i = 0 ; i < count ; i++ )
                {
                    sum += values [ i ];
                    sumOfSquares += values [ i ] * values [ i ];
                }

                result = count * sumOfSquares - sum * sum;
            }

            return result;
        }

        public static double SampleVariance ( double [ ] values )
        {
            double result = double.NaN;
            if ( values != null && values.Length > 1 )
            {
                int count = values.Length;
                // Math.Max clamps the small negative results that rounding can produce when all
                // values are nearly equal.
                result = Math.Max ( 0 , ScaledSumOfSquares ( values ) / ( count * ( count - 1 ) ) );
            }

            return result;
        }

        public static double PopulationVariance ( double [ ] values )
        {
            double result = double.NaN;
            // A single value is accepted and gives 1·x² − x² = 0.
            if ( values != null && values.Length != 0 )
            {
                int count = values.Length;
                result = Math.Max ( 0 , ScaledSumOfSquares ( values ) / ( count * count ) );
            }

            return result;
        }

        /// <summary>
        /// Exact powers from 10^0 to 10^15, indexed by exponent.
        /// </summary>
        public static double [ ] PowersOfTen = new double [ ] { 1 , 10 , 100 , 1000 , 10000 , 100000 , 1e+06 , 1e+07 , 1e+08 , 1e+09 , 1e+10 , 1e+11 , 1e+12 , 1e+13 , 1e+14 , 1e+15 };
    }


    /// <summary>
    ///  Creates the criteria for a criteria value.
    /// </summary>

    internal sealed class CriteriaFactory
    {

        /// <summary>
        /// Bool, double and error values that arrive already typed become criteria with operator
        /// None, which matches by equality. Other values are turned into display text, a leading
        /// operator is split off, and the rest is tried in turn as TRUE/FALSE, a number, an error
        /// text and finally plain text. Example: &lt;&gt;apple gives NotEqual with text apple, and
        /// a* gives a wildcard text match.
        /// </summary>
        public static Criteria2 CreateCriteria ( Object value , bool date1904 )
        {
            if ( value is bool )
            {
                return new BooleanCriteria ( CriteriaOperator.None , ( bool ) value );
            }

            if ( value is double )
            {
                return new NumericCriteria ( CriteriaOperator.None , ( double ) value , date1904 );
            }

            if ( value is ErrorValue )
            {
                return new ErrorCriteria ( CriteriaOperator.None , ( ErrorValue ) value );
            }

            // An int or any other non-double number also lands here and is then parsed from its
            // display text.
            String text = FormulaHelpers.ToDisplayString ( value );
            CriteriaOperator op = CriteriaOperator.ParseOperator ( text );

            if ( op != CriteriaOperator.None )
            {
                // The length of the operator's symbol is passed to StringHelper.Substring as the
                // start of the remaining text. None has an empty symbol, so it skips this step.
                text = StringHelper.Substring ( text , op.GetSymbol ( ).Length );
            }

            bool [ ] logical = new bool [ 1 ];
            // Only the words true and false, in any letter case, qualify here; numbers, dates and
            // null are switched off for this test.
            if ( FormulaHelpers.TryConvertToBoolFull ( text , logical , date1904 , false , false , false , true ) )
            {
                return new BooleanCriteria ( op , logical [ 0 ] );
            }

            double [ ] number = new double [ 1 ];
            // Numeric text is tried through SpreadsheetHelpers.TryParseDouble, while date text and
            // booleans are switched off.
            if ( FormulaHelpers.TryConvertToDoubleFull ( text , number , date1904 , false , true , false , true , false ) )
            {
                return new NumericCriteria ( op , number [ 0 ] , date1904 );
            }

            // Error texts such as #N/A, in any letter case, give an ErrorCriteria that keeps the
            // operator.
            ErrorValue error = ErrorValue.Parse ( text );
            if ( error != null )
            {
                return new ErrorCriteria ( op , error );
            }

            // STRING case

            return new TextCriteria ( op , text , true , true );
        }
    }


    /// <summary>
    ///  Comparison operator of a criteria.
    /// </summary>

    internal sealed class CriteriaOperator
    {

        /// <summary>
        /// Instances exist only as the static fields below, and the methods switch on the integer
        /// code: 0 None, 1 Equal, 2 NotEqual, 3 LessOrEqual, 4 Less, 5 Greater, 6 GreaterOrEqual.
        /// </summary>
        private CriteriaOperator ( int code , string symbol )
        {
            this.code = code;
            this.symbol = symbol;
        }


        public int GetCode ( )
        {
            return this.code;
        }

        public string GetSymbol ( )
        {
            return this.symbol;
        }
        
        /// <summary>
        ///  Check the logical value.
        /// </summary>

        public bool CompareBool ( bool value )
        {
            // Used with a wildcard match result: None and Equal want a match, NotEqual wants no
            // match, and the ordering operators never succeed.
            switch ( code )
            {
                case 0:
                case 1:
                    return value;
                case 2:
                    return !value;
                default:
                    return false;
            }
        }

        /// <summary>
        ///  Check the numeric value.
        /// </summary>

        public bool CompareNumber ( double difference )
        {
            // difference is the cell minus the criteria value, so the test reads as "cell op
            // value". Example: Greater with value 10 and cell 12 gets 2 > 0, true; LessOrEqual
            // with cell 10 gets 0 ≤ 0, true. For TextCriteria it is a CompareTo result, where only
            // the sign matters.
            switch ( code )
            {
                case 0:
                case 1:
                    return difference == 0;
                case 2:
                    return !( difference == 0 );
                case 3:
                    return difference <= 0;
                case 4:
                    return difference < 0;
                case 5:
                    return difference > 0;
                case 6:
                    return difference >= 0;
                default:
                    return false;
            }
        }


        /// <summary>
        ///  Finds the operator at the start of a string.
        /// </summary>

        public static CriteriaOperator ParseOperator ( string text )
        {
            // Null text throws here. Only the first one or two characters are read, and each
            // two-character symbol is tested before its one-character prefix.
            int length = text.Length;
            if ( length == 0 )
            {
                return None;
            }

            char first = text [ 0 ];
            switch ( first )
            {
                // Only a single '=' is taken, so ==5 gives Equal and leaves =5 as the rest.
                case '=':
                    return Equal;
                case '>':
                    if ( 1 < length && text [ 1 ] == '=' )
                    {
                        return GreaterOrEqual;
                    }

                    return Greater;
                case '<':
                    // <> gives NotEqual and <= gives LessOrEqual; any other second character, or
                    // none at all, gives Less.
                    if ( 1 < length )
                    {
                        switch ( text [ 1 ] )
                        {
                            case '=':
                                return LessOrEqual;
                            case '>':
                                return NotEqual;
                        }
                    }

                    return Less;
                default:
                    return None;
            }
        }

        /// <summary>
        /// CreateCriteria uses None for typed values and for text without a leading operator. None
        /// behaves like Equal in CompareNumber and CompareBool, but TextCriteria.Matches treats the
        /// two differently for empty text.
        /// </summary>
        public static CriteriaOperator None = new CriteriaOperator ( 0 , "" );

        public static CriteriaOperator Equal = new CriteriaOperator ( 1 , "=" );

        public static CriteriaOperator NotEqual = new CriteriaOperator ( 2 , "<>" );

        public static CriteriaOperator LessOrEqual = new CriteriaOperator ( 3 , "<=" );

        public static CriteriaOperator Less = new CriteriaOperator ( 4 , "<" );

        public static CriteriaOperator Greater = new CriteriaOperator ( 5 , ">" );

        public static CriteriaOperator GreaterOrEqual = new CriteriaOperator ( 6 , ">=" );

        private int code;

        private string symbol;
    }


    /// <summary>
    ///  Abstract class for Conditional.
    /// </summary>

    internal abstract class QueryBase : IXmlEventSink , IQuery
    {

        /// <summary>
        /// Sets up callbacks in both directions: the session is told to send its events to this
        /// object, and an IncrementalXmlParser is created over source with this object as its event
        /// sink. The Config calls pass settings as name=value text, and y and T are called with
        /// false. Output capture starts off.
        /// </summary>
        protected internal QueryBase ( LineReaderBase session , Object source )
        {
            this.session = session;
            this.session.SetSink ( this );

            this.source = source;
            this.settings = new IncrementalXmlParser ( this , source );

            this.settings.Config ( "CacheContent=false" );
            this.settings.Config ( "CheckPendingException=false" );
            this.settings.y ( false );
            this.settings.T ( false );

            this.buffer = new TextBuffer ( );
            this.capturing = false;
        }


        /// <summary>
        /// Asks the session for its next step through ReadNext. Closing does not release the parser
        /// or the session; Shutdown does that.
        /// </summary>
        public virtual void Close ( )
        {
            this.session.ReadNext ( );
        }

        /// <summary>
        /// Options reach the parser as raw text through FeedText; IQuery.W routes here as well.
        /// </summary>
        public void SetOption ( String option )
        {
            this.settings.FeedText ( option );
        }

        /// <summary>
        /// The explicit interface members below only forward each event to the matching public
        /// handler.
        /// </summary>
        void IQuery.W ( String text ) { SetOption ( text ); }
        void IXmlEventSink.E ( String text ) { AppendOutput ( text ); }
        void IXmlEventSink.F ( String text ) { AppendDiagnostic ( text ); }
        void IXmlEventSink.S ( String text ) { OnText ( text ); }
        void IXmlEventSink.I ( String prefix ) { OnName ( prefix ); }
        void IXmlEventSink.k ( String text ) { OnTitle ( text ); }
        void IXmlEventSink.u ( String text ) { OnCaption ( text ); }
        void IXmlEventSink.W ( int code , String description ) { OnIndexedText ( code , description ); }
        void IXmlEventSink.S ( String name , String [ ] values ) { OnTextList ( name , values ); }
        void IXmlEventSink.I ( String id , String text ) { OnNamedValue ( id , text ); }
        void IXmlEventSink.u ( String prefix , String uri ) { OnNamedText ( prefix , uri ); }
        /// <summary>
        /// Element events pass through the prefix-stripping methods below: ReadStartElement ends in
        /// SetFlag and j ends in ClearFlag, each with the isEmpty value passed as its flag.
        /// </summary>
        void IXmlEventSink.j ( String uri , String qName , String localName , bool isEmpty ) { ClearFlagWithPrefix ( uri , qName , localName , isEmpty ); }
        void IXmlEventSink.ReadStartElement ( String uri , String qName , String localName , bool isEmpty ) { ApplyFlagWithPrefix ( uri , qName , localName , isEmpty ); }

        /// <summary>
        /// No-op virtual hooks. They receive the element name with any prefix already removed.
        /// </summary>
        public virtual void SetFlag ( String name , bool value )
        {
        }

        public virtual void ClearFlag ( String name , bool value )
        {
        }

        /// <summary>
        /// These handlers are empty and not virtual. A subclass can only hide them with new, and
        /// the interface forwards above would still call these base versions.
        /// </summary>
        public void OnText ( String text )
        {
        }

        public void OnName ( String name )
        {
        }

        public void OnIndexedText ( int index , String text )
        {
        }

        public void OnTextList ( String text , String [ ] values )
        {
        }

        public void OnTitle ( String title )
        {
        }

        public void OnCaption ( String caption )
        {
        }

        public void OnNamedValue ( String name , String value )
        {
        }

        public void OnNamedText ( String name , String text )
        {
        }

        /// <summary>
        /// prefix and value are not used. A name containing ':' is passed to StringHelper.Substring with
        /// the position just after its first colon before SetFlag.
        /// </summary>
        public void ApplyFlagWithPrefix ( String prefix , String name , String value , bool flag )
        {
            int index = name.IndexOf ( ":" );
            if ( index >= 0 )
            {
                name = StringHelper.Substring ( name , index + 1 );
            }

            SetFlag ( name , flag );
        }

        /// <summary>
        /// Same prefix handling as ApplyFlagWithPrefix, but the name goes to ClearFlag: ns:item
        /// becomes item, and a name without a colon is passed on as it is.
        /// </summary>
        public void ClearFlagWithPrefix ( String prefix , String name , String value , bool flag )
        {
            int index = name.IndexOf ( ":" );
            if ( index >= 0 )
            {
                name = StringHelper.Substring ( name , index + 1 );
            }

            ClearFlag ( name , flag );
        }

        /// <summary>
        /// Text is kept only while capturing is true. Output and diagnostic text both go into the
        /// same buffer.
        /// </summary>
        public virtual void AppendOutput ( String text )
        {
            if ( capturing )
            {
                buffer.Append ( text );
            }
        }

        public virtual void AppendDiagnostic ( String text )
        {
            if ( capturing )
            {
                buffer.Append ( text );
            }
        }

        /// <summary>
        /// Releases the parser first and then closes the session.
        /// </summary>
        public void Shutdown ( )
        {
            settings.Dispose ( );

            session.Close ( );
        }

        protected internal LineReaderBase session;

        protected internal IncrementalXmlParser settings;

        protected internal TextBuffer buffer;

        protected internal bool capturing;

        protected internal Object source;
    }


    /// <summary>
    ///  Compares the detection cell with the target cell on the numeric basis.
    /// </summary>

    internal sealed class NumericCriteria : Criteria2
    {

        /// <summary>
        /// value is the parsed criteria number, and date1904 picks the date system used when a
        /// DateTime cell is turned into a serial.
        /// </summary>
        public NumericCriteria ( CriteriaOperator op , double value , bool date1904 )
        {
            this.op = op;
            this.value = value;
            this.date1904 = date1904;
        }


        public bool Matches ( Object cell )
        {
            double[] number = new double[1];
            // Text cells take a shortcut based on the operator. None and Equal go on to try the
            // text as a number, NotEqual accepts every string at once (even 10 as text against
            // 10), and the ordering operators reject every string.
            if ( cell is String )
            {
                switch ( op.GetCode ( ) )
                {
                    case 0:
                    case 1:
                        break;
                    case 2:
                        return true;
                    default:
                        return false;
                }
            }

            // Nulls, booleans and date text fail here and give false, while a DateTime cell counts
            // as its serial. Example: Less with value 100 and cell 42.5 gives difference −57.5, so
            // true.
            if ( !FormulaHelpers.TryConvertToDoubleFull ( cell , number , date1904 , false , true , false , true , false ) )
            {
                return false;
            }

            return op.CompareNumber ( number [ 0 ] - value );
        }

        /// <summary>
        ///  Numeric compare operator
        /// </summary>

        private CriteriaOperator op;

        private double value;

        private bool date1904;
    }


    /// <summary>
    ///  Compares the detection cell with the target cell on the boolean basis.
    /// </summary>

    internal sealed class BooleanCriteria : Criteria2
    {

        /// <summary>
        /// The target is stored as 1 or 0 so that the shared numeric comparison can be used.
        /// </summary>
        public BooleanCriteria ( CriteriaOperator op , bool value )
        {
            this.op = op;
            this.value = value ? 1 : 0;
        }


        public bool Matches ( Object cell )
        {
            // Only real bool cells can match; the text TRUE or the number 1 gives false. Example:
            // NotEqual with true against a false cell gives 0 − 1 = −1, which is not zero, so
            // true; Greater with false against a true cell gives 1 > 0, so true.
            if ( cell is bool )
            {
                int actual = ( bool ) cell ? 1 : 0;
                return op.CompareNumber ( actual - value );
            }

            return false;
        }

        private CriteriaOperator op;

        private int value;
    }


    /// <summary>
    ///  Compares the detection cell with the target cell on the error basis.
    /// </summary>

    internal sealed class ErrorCriteria : Criteria2
    {

        /// <summary>
        /// Keeps only the code of the error; the ErrorValue object itself is not stored.
        /// </summary>
        public ErrorCriteria ( CriteriaOperator op , ErrorValue error )
        {
            this.op = op;
            this.code = error.GetCode ( );
        }


        public bool Matches ( Object cell )
        {
            if ( cell is ErrorValue )
            {
                // Criteria or cells that are CircularReference or Empty never match. The cell
                // tests compare object references, which works because each error kind has a
                // single instance.
                if ( ( code == ErrorValue.CircularReference.GetCode ( ) ) || ( code == ErrorValue.Empty.GetCode ( ) ) ||
                      ( cell == ErrorValue.Empty ) || ( cell == ErrorValue.CircularReference ) )
                {
                    return false;
                }

                // Remaining pairs are compared by code. Example: None with #N/A (42) against a
                // #N/A cell gives 0, true; Greater with #DIV/0! (7) against a #REF! cell (23)
                // gives 16 > 0, true.
                int actual = ( ( ErrorValue ) cell ).GetCode ( );
                return op.CompareNumber ( actual - code );
            }

            return false;
        }

        private CriteriaOperator op;

        private int code;
    }


    /// <summary>
    ///  Compares the detection cell with the target cell on the string basis.
    /// </summary>

    internal sealed class TextCriteria : Criteria2
    {

        /// <summary>
        /// With ignoreCase, the pattern is lower-cased once here, and each cell text in Matches and
        /// IndexOf is lower-cased too, using the current culture. pattern and anchored must be set
        /// before BuildRegex reads them.
        /// </summary>
        public TextCriteria ( CriteriaOperator op , String pattern , bool ignoreCase , bool anchored )
        {
            this.op = op;
            this.ignoreCase = ignoreCase;
            if ( ignoreCase )
            {
                pattern = pattern.ToLower ( );
            }

            this.pattern = pattern;
            this.anchored = anchored;


            // Only None, Equal and NotEqual use wildcards. The ordering operators keep regex null,
            // so their * and ? are compared as plain text by CompareTo.
            switch ( op.GetCode ( ) )
            {
                case 0:
                case 1:
                case 2:
                    this.regex = BuildRegex ( );
                    break;

                default:
                    // skip generating the regular exp.
                    this.regex = null;
                    break;
            }
        }


        /// <summary>
        /// Turns spreadsheet wildcards into a regex: '?' is one character, '*' any run, and '~*' or
        /// '~?' a literal. Example: "a*b?" becomes "^a.*b.\z". Returns null when there is no
        /// wildcard, so plain text goes to CompareTo.
        /// </summary>
        private Regex BuildRegex ( )
        {
            TextBuffer expression = new TextBuffer ( );
            // When anchored, the pattern must cover the whole text: ^ is added here and \z after
            // the scan.
            if ( anchored )
            {
                expression.Append ( "^" );
            }

            bool hasWildcard = false;
            int length = this.pattern.Length;


            for ( int i = 0 ; i < length ; ++i )
            {
                char c = this.pattern [ i ];
                switch ( c )
                {
                    case '?':
                        hasWildcard = true;
                        expression.Append ( '.' );
                        continue;
                    case '*':
                        hasWildcard = true;
                        expression.Append ( ".*" );
                        continue;
                    // A tilde escapes only * and ?. ~* becomes \* and still sets hasWildcard, so
                    // the pattern a~* gets a regex that matches exactly the text a*. A tilde
                    // before anything else, or at the end, is kept as a literal ~.
                    case '~':
                        if ( i + 1 < length )
                        {
                            c = this.pattern [ i + 1 ];
                            if ( c == '*' || c == '?' )
                            {
                                hasWildcard = true;
                                expression.Append ( "\\" ).Append ( c );
                                ++i;
                                continue;
                            }
                        }

                        expression.Append ( "~" );
                        continue;
                        // these char must be escaped in the regular expression.
                    case '[':
                    case ']':
                    case '+':
                    case '/':
                    case '^':
                    case '.':
                    case '$':
                    case '|':
                    case '{':
                    case '}':
                    case '(':
                    case ')':
                    case '\\':
                        // Each listed metacharacter gets a backslash so that the regex treats it
                        // literally; a.b becomes a\.b and matches only a real dot.
                        expression.Append ( "\\" ).Append ( c );
                        continue;
                    default:
                        expression.Append ( c );
                        continue;
                }
            }

            // Singleline lets . and .* also match newline characters.
            if ( hasWildcard )
            {
                if ( anchored )
                {
                    expression.Append ( "\\z" );
                }

                return new Regex ( expression.ToString ( ) , RegexOptions.Singleline );
            }

            return null;
        }


        public bool Matches ( Object cell )
        {
            // A null cell counts as empty: None and Equal match only when the pattern is empty,
            // and every other operator fails. Example: Equal with an empty pattern matches a null
            // cell.
            if ( cell == null )
            {
                switch ( this.op.GetCode ( ) )
                {
                    case 0:
                    case 1:
                        return pattern.Length == 0;
                }

                return false;
            }

            // Numbers, booleans and error values never match text criteria.
            if ( !( cell is String ) )
            {
                return false;
            }

            String text = ( String ) cell;
            if ( ignoreCase )
            {
                text = text.ToLower ( );
            }

            // When both texts are empty, None and NotEqual match and Equal does not. So Equal with
            // an empty pattern matches null cells but not empty strings, while None with an empty
            // pattern matches both.
            if ( ( text.Length == 0 ) && ( this.pattern.Length == 0 ) )
            {
                switch ( this.op.GetCode ( ) )
                {
                    case 0:
                        return true;
                    case 1:
                        return false;
                    case 2:
                        return true;
                }

                return false;
            }

            // Wildcard patterns report match or no match through CompareBool, so Equal with a*
            // matches apple, and NotEqual with a* matches everything that does not start with a.
            if ( this.regex != null )
            {
                return op.CompareBool ( this.regex.IsMatch ( text ) );
            }

            {
                // Plain text uses the culture-sensitive String.CompareTo, and its sign feeds
                // CompareNumber: Greater with m is true for n and false for a and for m. With None
                // or Equal, this is a whole-text equality test.
                int comparison = text.CompareTo ( this.pattern );
                return op.CompareNumber ( comparison );
            }
        }


        public int IndexOf ( String text , int start )
        {
            // Returns -1 for null or empty text or for a start position outside it; otherwise
            // returns the position of the first match at or after start.
            if ( FormulaHelpers.IsEmptyText ( text ) || start < 0 || start >= text.Length )
            {
                return -1;
            }

            if ( ignoreCase )
            {
                text = text.ToLower ( );
            }

            // Without a regex, the lower-cased pattern is searched as plain text with
            // String.IndexOf, which compares using the current culture.
            if ( regex == null )
            {
                int index = text.IndexOf ( this.pattern , start );
                return index;
            }

            // With a regex, the index of the first match found from start, measured in the whole
            // text, is returned.
            MatchCollection matches = this.regex.Matches ( text , start );
            if ( matches.Count > 0 )
            {
                return matches [ 0 ].Index;
            }

            return -1;
        }

        private CriteriaOperator op;

        private bool ignoreCase;

        private String pattern;

        private Regex regex;

        private bool anchored;
    }
}
