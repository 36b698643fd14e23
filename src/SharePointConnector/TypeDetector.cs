using System;
using System.Globalization;

namespace SharePointConnector {
    /// <summary>
    /// A simple object to generate and test formats.
    /// </summary>
    internal class TypeDetector {

        /// <summary>
        /// Test format.
        /// 
        /// This is a complicated method to try to match the more-complicated input with more
        /// restrictive output types.
        /// </summary>
        public string Detect(string value) {
            // Values for which DT returns true leave every flag unchanged and only report the
            // current type, so they never narrow a column.
            if (!AttributeMatcher.IsNullOrEmpty(value)) {
                
                if (this.trackLength) {
                    if (value.Length > this.longestValue) {
                        this.longestValue = value.Length;
                    }
                }

                // Any value that is not skipped moves the column out of the "unknown" state, even
                // if it rules out every type.
                this.isUnknown = false;

                bool sawCurrency = false;
                bool sawDecimal = false;
                bool sawDigit = false;
                bool sawMantissaDigit = false;
                bool sawExponent = false;
                bool sawExponentDigit = false;
                bool sawExponentSign = false;
                int numSpaces = 0;
                int numDigits = 0;

                // Mark types as false as necessary
                if (this.isInteger || this.isLong || this.isDouble || this.isBoolean || this.isCurrency || this.isDecimal) {
                    for (int i = 0; i < value.Length; i++) {
                        char ch = value[i];

                        if('A' <= ch && ch <= 'Z' || 'a' <= ch && ch <= 'z')
                        {
                            if (this.isBoolean)
                            {
                                if (ch == 't' || ch == 'T' || ch == 'f' || ch == 'F')
                                {
                                    // A single t or f counts as a boolean; a longer value must be
                                    // "true" or "false" as matched by o.
                                    if (value.Length > 1 && !(StringHelper.EqualsIgnoreCase(value, "true") || StringHelper.EqualsIgnoreCase(value, "false")))
                                    {
                                        isBoolean = false;
                                    }
                                }
                                else
                                {
                                    isBoolean = false;
                                }
                            }
                            // Only the first letter e or E after at least one mantissa digit is
                            // read as an exponent; for example, "1e5" continues, while "e5" or
                            // "1e5e" ends every numeric type.
                            if (sawMantissaDigit)
                            {
                                if (ch == 'E' || ch == 'e')
                                {
                                    if (!sawExponent)
                                    {
                                        sawExponent = true;
                                        // An exponent also marks the value as having a decimal
                                        // part, which keeps the digit-and-space rule after the
                                        // loop from rejecting it.
                                        sawDecimal = true;
                                        continue;
                                    }
                                }
                            }
                            this.isInteger = false;
                            this.isLong = false;
                            this.isDouble = false;
                            this.isCurrency = false;
                            this.isDecimal = false;
                            sawExponentDigit = false;
                            // The loop stops at the first letter that is not accepted, so later
                            // characters are never examined.
                            break;
                        }
                        else
                        {
                            // Any character that is not a letter rules out boolean.
                            isBoolean = false;
                        }
                        
                        // Ignore since we've already set the type
                        if (this.isCurrency || this.isInteger || this.isLong || this.isDouble || this.isDecimal)
                        {
                            // Check for 0-9
                            if (ch < '0' || ch > '9')
                            {
                                // A second decimal separator, for example "1.2.3", rules out
                                // currency and double as well as the integer types.
                                if (ch == this.decimalSeparator)
                                {
                                    this.isInteger = false;
                                    this.isLong = false;
                                    if (sawDecimal)
                                    {
                                        this.isCurrency = false;
                                        this.isDouble = false;
                                    }
                                    else
                                    {
                                        sawDecimal = true;
                                    }
                                }
                                else if ((char.GetUnicodeCategory(ch) == UnicodeCategory.CurrencySymbol))
                                {
                                    this.isInteger = false;
                                    this.isLong = false;
                                    this.isDouble = false;
                                    // Only one currency symbol is allowed; a second symbol rules
                                    // out currency.
                                    if (sawCurrency)
                                    {
                                        this.isCurrency = false;
                                    }
                                    else
                                    {
                                        sawCurrency = true;
                                        // The space count restarts after the currency symbol, so
                                        // one space between the symbol and the number is still
                                        // allowed.
                                        numSpaces = 0;
                                    }
                                }
                                else if ((ch == this.minusSign || ch == this.plusSign) && sawExponent && !sawExponentSign && !sawExponentDigit)
                                {
                                    sawExponentSign = true;
                                }
                                else
                                {
                                    // Group separators are skipped anywhere in the value, so
                                    // "1,2,3" with a comma separator still counts as an integer.
                                    if (ch == this.groupSeparator)
                                    {
                                        continue;
                                    }

                                    // A leading sign is allowed only at position 0; any other such
                                    // character rules out the integer and floating types.
                                    if (ch != this.minusSign && ch != this.plusSign || i > 0)
                                    {
                                        this.isInteger = false;
                                        this.isLong = false;
                                        this.isDouble = false;

                                        if (ch == ' ')
                                        {
                                            numSpaces++;
                                        }
                                        if (sawCurrency && numSpaces > 1)
                                        {
                                            this.isCurrency = false;
                                        }
                                        else if (ch != ' ')
                                        {
                                            // A percent sign is allowed only as the last
                                            // character, not the first, and only when percent is
                                            // enabled.
                                            if (ch != this.percentSign || !this.allowPercent || i == 0 || i != value.Length - 1)
                                            {
                                                this.isCurrency = false;
                                            }
                                        }
                                        // A value that ends with a space but has no currency
                                        // symbol is not currency.
                                        if (!sawCurrency && numSpaces >= 1 && i == value.Length - 1)
                                        {
                                            this.isCurrency = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                numDigits++;
                                // It's a number
                                sawDigit = true;
                                if (!sawMantissaDigit && !sawExponent)
                                {
                                    sawMantissaDigit = true;
                                }
                                else if (sawExponent && !sawExponentDigit)
                                {
                                    sawExponentDigit = true;
                                }
                            }

                            // Determine size best integer of integer types.
                            if (i > 11)
                            {
                                this.isInteger = false;
                            }
                            else if (i > 20)
                            {
                                this.isLong = false;
                            }
                            else if (i > 309)
                            {
                                this.isDouble = false;
                            }
                        }
                    }
                }

                // An exponent without any digits after it cannot be a number.
                if ((this.isInteger || this.isLong || this.isDouble || this.isCurrency) && sawMantissaDigit && sawExponent && !sawExponentDigit)
                {
                    this.isInteger = false;
                    this.isLong = false;
                    this.isDouble = false;
                    this.isCurrency = false;
                }
                // With decimal detection on, any complete exponent form such as "1e5" makes the
                // column decimal and rules out all the narrower numeric types.
                if (this.detectDecimal && sawExponent && sawMantissaDigit && sawExponentDigit)
                {
                    this.isDecimal = true;
                    this.isInteger = (this.isLong = (this.isDouble = (this.isCurrency = false)));
                }

                // Values without digits, or with several digits separated by spaces
                // and no decimal separator, are not numbers.
                if (!sawDigit || (numDigits > 1 && !sawDecimal && numSpaces >= 1))
                {
                    this.isInteger = false;
                    this.isDouble = false;
                    this.isLong = false;
                    this.isCurrency = false;
                }

                // Now that we have a type, we attempt to parse the values at the
                // limits of each type's number of digits.
                if (this.isInteger)
                {
                    // Ten digits is the widest int value, with or without a leading minus sign; at
                    // exactly that width the value is parsed to catch overflow, such as
                    // 2147483648.
                    int maxLength = 10;
                    if (numDigits == maxLength) {
                        int parsed;
                        this.isInteger = int.TryParse(value,
                                                NumberStyles.Any,
                                                culture.NumberFormat,
                                                out parsed);
                    }
                    else if (numDigits > maxLength)
                    {
                        this.isInteger = false;
                    }
                }

                if (!this.isInteger) {
                    if (this.isLong) {
                        // Here the whole value length is compared, not the digit count, so group
                        // separators or signs count toward the 19 or 20 limit.
                        int maxLength = value[0] == this.minusSign ? 20 : 19;
                        if (value.Length == maxLength) {
                            long parsed;
                            this.isLong = long.TryParse(value,
                                                     NumberStyles.Any,
                                                     culture.NumberFormat,
                                                     out parsed);
                        }
                        else if (value.Length > maxLength)
                        {
                            this.isLong = false;
                        }
                    }

                    if (!this.isLong) {
                        if (this.isDouble) {
                            int maxLength = value[0] == this.minusSign ? 309 : 308;
                            // Only values at or beyond 308 characters are parsed, to catch ones
                            // that overflow a double.
                            if (value.Length >= maxLength) {
                                double parsed;
                                this.isDouble = double.TryParse(value,
                                                             NumberStyles.Any,
                                                             culture.NumberFormat,
                                                             out parsed);
                            }
                        }
                        else if (this.isBoolean || this.isCurrency)
                        {
                            // Booleans and currency values are not dates or times.
                            this.isTime = false;
                            this.isDate = false;
                            this.isDateTime = false;
                        }
                        else if (this.isTime || this.isDate || this.isDateTime) {
                            if (this.isTime) {
                                this.TestTime(value, this.timeFormats);
                            }
                            if (this.isDate || this.isDateTime) {
                                this.TestDateTime(value, this.dateTimeFormats);
                            }
                        }
                    }
                }
            }
            return this.GetTypeName();
        }

        private bool IsTimeOfDay(string value) {
            return TypeDetector.TimeOfDayPattern.Match(value).HasCurrent();
        }

        /// <summary>
        /// Test if the value parses as a date or a datetime with the given formats.
        /// </summary>
        private void TestDateTime(string value, string[] formats) {
            // An empty value counts as a date only when an epoch format is configured.
            if (AttributeMatcher.NT(value.Trim()) && !this.dateFormatsHaveEpoch) {
                this.isDate = false;
                this.isDateTime = false;
                return;
            }

            try {
                // A parse failure throws and is caught below, which rules out both date and
                // datetime.
                DateTimeValue2 parsedTime = DateTimeValue2.L().g(value, formats, false, true, true, this.culture, true, true, this.strictParsing);
                if (this.checkFirstValue) {
                    // Only the first parsed value is checked: when the text before its first comma
                    // satisfies fI, the column is neither date nor datetime.
                    if (value.IndexOf(',') > 0 && AttributeMatcher.fI(value.Substring(0, value.IndexOf(',')))) {
                        this.isDate = false;
                        this.isDateTime = false;
                    }
                    this.checkFirstValue = false;
                }
                // A value with a nonzero time component cannot be a plain date, but may still be a
                // datetime.
                if (parsedTime.jx() != 0 || parsedTime.jw() != 0 || parsedTime.js() != 0) {
                    this.isDate = false;
                }
            } catch (System.Exception)
            {
                this.isDate = false;
                this.isDateTime = false;
            }
        }

        /// <summary>
        /// Test if the value parses as a time with the given formats.
        /// </summary>
        private void TestTime(string value, string[] formats) {
            // A value matching hh:mm:ss with optional fractional seconds is taken as a time
            // without calling the parser, and rules out date.
            if (this.IsTimeOfDay(value)) {
                this.isDate = false;
                return;
            }

            TimeSpanValue parser = TimeSpanValue.T();

            bool empty = AttributeMatcher.NT(value.Trim());
            // With configured formats, a successful parse is enough; without them, the value must
            // contain a time separator after its first character before it is parsed.
            if (formats.Length != 0) {
                if (empty && !this.timeFormatsHaveEpoch) {
                    this.isTime = false;
                    return;
                }

                try {
                    if (parser.D(value, formats, true, true, this.culture) != null) {
                        this.isDate = false;
                        return;
                    }
                }
                catch (System.Exception) {
                }
            } else if (!empty) {
                try {
                    bool foundIt = false;
                    for (int i = 0; !foundIt && i < this.timeSeparators.Length; i++) {
                        if (value.IndexOf(this.timeSeparators[i]) > 0) {
                            foundIt = true;
                        }
                    }
                    if (foundIt) {
                        parser.D(value, formats, true, true, this.culture);
                        this.isDate = false;
                        return;
                    }
                } catch (ParseException) {
                }
            }
            // Every path that does not return above ends here, so a value that matches no time
            // rule rules out time.
            this.isTime = false;
        }

        /// <summary>
        /// Get the format type.
        /// </summary>
        /// <returns> The format type. </returns>
        public string GetTypeName() {
            // Flags are checked in a fixed order, so when several are still true the narrowest
            // numeric type wins; for example, "5" reports integer even though long and double also
            // hold.
            if (this.isUnknown) {
                return "unknown";
            }
            if (this.isInteger) {
                return "integer";
            }
            if (this.isLong) {
                return "long";
            }
            if (this.isDouble) {
                return "double";
            }
            if (this.isCurrency) {
                return "currency";
            }
            if (this.isBoolean) {
                return "boolean";
            }
            if (this.isDate) {
                return "date";
            }
            if (this.isTime) {
                return "time";
            }
            if (this.isDateTime) {
                return "datetime";
            }
            if (this.isDecimal) {
                return "decimal";
            }

            return "string";
        }

        /// <summary>
        /// Set the preferred format type according to the string parameter.
        /// </summary>
        /// <param name="formatType"> If the format type does not match an existing format, the type becomes unknown. </param>
        public void SetTypeName(string formatType) {
            this.isUnknown = false;
            this.isCurrency = false;
            this.isInteger = false;
            this.isLong = false;
            this.isDouble = false;
            this.isTime = false;
            this.isDate = false;
            this.isDateTime = false;
            this.isBoolean = false;
            this.isDecimal = false;
            // Type names are matched without regard to case; an unrecognized name sets unknown,
            // while "string" leaves every flag false.
            string lc = formatType.ToLower();

            if (!lc.Equals("string")) {
                if (lc.Equals("int") || lc.Equals("integer") || lc.Equals("int32")) {
                    this.isInteger = true;
                } else if (lc.Equals("long") || lc.Equals("int64") || lc.Equals("bigint")) {
                    this.isLong = true;
                } else if (lc.Equals("bool") || lc.Equals("boolean")) {
                    this.isBoolean = true;
                } else if (lc.Equals("double")) {
                    this.isDouble = true;
                } else if (lc.Equals("datetime") || lc.Equals("timestamp")) {
                    this.isDateTime = true;
                } else if (lc.Equals("date")) {
                    this.isDate = true;
                } else if (lc.Equals("time")) {
                    this.isTime = true;
                } else if (lc.Equals("currency")) {
                    this.isCurrency = true;
                } else if (lc.Equals("decimal") || lc.Equals("numeric")) {
                    this.isDecimal = true;
                } else {
                    this.isUnknown = true;
                }
            }
        }

        /// <summary>
        /// Test for equality.
        /// </summary>
        public override bool Equals(object other) {
            // Equality depends only on the name and casts without a type check, so comparing with
            // another type throws; GetHashCode is not overridden to match.
            return other != null && ((TypeDetector)other).GetName().Equals(this.name);
        }

        /// <summary>
        /// Return the key for this format.
        /// </summary>
        public string GetName() {
            return this.name;
        }

        /// <summary>
        /// Get the maximum length for this format type.
        /// @return
        /// </summary>
        public int GetSize() {
            // Each type has a fixed display width, and a tracked longest value can only enlarge
            // it.
            int length = -1;
            if (this.isInteger)
            {
                length = 11;
            }
            else if (this.isLong)
            {
                length = 20;
            }
            else if (this.isDouble)
            {
                length = 22;
            }
            else if (this.isCurrency)
            {
                length = 38;
            }
            else if (this.isBoolean)
            {
                // Boolean, date and datetime return their fixed widths at once, so the longest
                // tracked value never changes them.
                return 1;
            }
            else if (this.isDate)
            {
                return 10;
            }
            else if (this.isDateTime)
            {
                return 16; // 10 + " " + "hh:mm".length()
            }
            else
            {
                length = 2000;
            }
            if (this.longestValue > length) {
                if (length == 2000) {
                    // Text columns round the longest value up to the next thousand; for example,
                    // 2345 characters gives 3000 and 3000 gives 4000.
                    return ((this.longestValue / 1000) + 1) * 1000;
                }
                return this.longestValue;
            }
            return length;
        }

        private static CultureInfo ResolveCulture(string cultureName, CultureInfo fallback) {
            if (!AttributeMatcher.IsNullOrEmpty(cultureName)) {
                // "Current" selects the current culture and "invariant" the invariant culture; any
                // other name must be a valid culture name.
                if (StringHelper.EqualsIgnoreCase(cultureName, "Current")) {
                    return CultureInfo.CurrentCulture;
                }
                if (cultureName.ToLowerInvariant().Equals("invariant")) {
                    return CultureInfo.InvariantCulture;
                }
                return CultureInfo.GetCultureInfo(cultureName);
            }
            return fallback;
        }

        private bool HasEpochFormat(string[] formats) {
            foreach (string fieldName in formats) {
                // An epoch format makes empty values still go through parsing, because those
                // formats can read them.
                if (AttributeMatcher.Iw(TypeDetector.EpochFormats, fieldName, true)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The hours range is 0 to 23, with one or two digits for hours, minutes and seconds, and
        /// up to eight fractional digits.
        /// </summary>
        private static PatternMatcher TimeOfDayPattern = new PatternMatcher("^(2[0-3]|[01]?[0-9]):([0-5]?[0-9]):([0-5]?[0-9])(\\.[0-9]{1,8})?$", 1);
        private static string[] EpochFormats = new string[] { "UNIX", "UNIXMILIS", "UNIX_17", "TICKS", "FILETICKS" };


        /// <summary>
        /// Construct a format for just the fieldname -- used for testing/detecting multiple string values/field.
        /// </summary>
        public TypeDetector(string name) : this(name, new DetectionOptions())
        {
        }

        /// <summary>
        /// Construct a format.
        /// </summary>
        public TypeDetector(string name, DetectionOptions options) {
            this.name = name;
            this.isBoolean = options.DetectBoolean;
            this.isCurrency = options.DetectCurrency;
            this.isTime = options.DetectTime;
            this.isDate = options.DetectDate;
            this.isDateTime = options.DetectDateTime;
            this.isDouble = options.DetectDouble;
            this.isInteger = options.DetectInteger;
            this.isLong = options.DetectLong;
            this.detectDecimal = options.DetectDecimal;
            this.trackLength = options.TrackLength;
            this.allowPercent = options.AllowPercent;
            this.dateTimeFormats = options.DateTimeFormats;
            this.dateFormatsHaveEpoch = this.HasEpochFormat(this.dateTimeFormats);
            this.timeFormats = options.TimeFormats;
            this.timeFormatsHaveEpoch = this.HasEpochFormat(this.timeFormats);
            this.strictParsing = options.StrictParsing;
            // Only columns that may be dates or datetimes have their first value checked for the
            // text before a comma.
            if (this.isDate || this.isDateTime) {
                this.checkFirstValue = true;
            }
            this.SetCulture(options.CultureName);
        }

        /// <summary>
        /// Set the locale for this parsing object, using the locale identifier passed in.  If the identifier is null or empty,
        /// then the invariant culture is used.
        /// @param cultureName The new locale identifier.
        /// </summary>
        public void SetCulture(string cultureName) {
            // Only ParseException is caught here; an unknown culture name or a multi-character
            // separator throws a different exception, which reaches the caller.
            try {
                this.culture = ResolveCulture(cultureName, CultureInfo.InvariantCulture);
                // Separators must be single characters because Detect compares them one character
                // at a time.
                this.decimalSeparator = Convert.ToChar(this.culture.NumberFormat.NumberDecimalSeparator);
                this.groupSeparator = Convert.ToChar(this.culture.NumberFormat.NumberGroupSeparator);
            } catch (ParseException) { }
        }

        private bool isUnknown = true;
        /// <summary>
        /// The value -1 means no length has been recorded yet, so any real value length replaces
        /// it.
        /// </summary>
        private int longestValue = -1;



        /// <summary>
        /// Whether values so far look like booleans.
        /// </summary>
        private bool isBoolean;
        /// <summary>
        /// Whether values so far look like currency.
        /// </summary>
        private bool isCurrency;
        /// <summary>
        /// Whether values so far look like times.
        /// </summary>
        private bool isTime;
        /// <summary>
        /// Whether values so far look like dates.
        /// </summary>
        private bool isDate;
        /// <summary>
        /// Whether values so far look like datetimes.
        /// </summary>
        private bool isDateTime;
        /// <summary>
        /// Whether values so far look like doubles.
        /// </summary>
        private bool isDouble;
        /// <summary>
        /// Whether values so far look like integers.
        /// </summary>
        private bool isInteger;
        /// <summary>
        /// Whether values so far look like longs.
        /// </summary>
        private bool isLong;
        /// <summary>
        /// Whether numbers with an exponent are treated as decimals.
        /// </summary>
        private bool detectDecimal;
        /// <summary>
        /// Whether this is stored as a decimal.
        /// </summary>
        private bool isDecimal;
        /// <summary>
        /// Whether a trailing percent sign is accepted in currency values.
        /// </summary>
        private bool allowPercent;
        /// <summary>
        /// The name of this format.
        /// </summary>
        private string name;
        /// <summary>
        /// Whether to track the length of the longest value.
        /// </summary>
        private bool trackLength;
        /// <summary>
        /// Whether the first date value still needs its text before a comma checked.
        /// </summary>
        private bool checkFirstValue;
        /// <summary>
        /// Stores the current locale identifier for formatting and parsing numeric values.
        /// </summary>
        private CultureInfo culture;
        /// <summary>
        /// The current locale's decimal separator.
        /// </summary>
        private char decimalSeparator;
        /// <summary>
        /// The current locale's thousands separator.
        /// </summary>
        private char groupSeparator;
        /// <summary>
        /// Indicates if the datetime formats include an epoch-based format, so that empty values are still tested.
        /// </summary>
        private bool dateFormatsHaveEpoch;
        /// <summary>
        /// Indicates if the time formats include an epoch-based format, so that empty values are still tested.
        /// </summary>
        private bool timeFormatsHaveEpoch;

        private readonly bool strictParsing;

        /// <summary>
        /// The negative sign.
        /// </summary>
        private char minusSign = '-';
        /// <summary>
        /// The positive sign.
        /// </summary>
        private char plusSign = '+';
        /// <summary>
        /// Used to indicate patterns of separation between fields.
        /// </summary>
        private char[] separators = {
                                '/', '-', ':', ' ', '.'
                            };
        /// <summary>
        /// Characters that separate the parts of a time value.
        /// </summary>
        private char[] timeSeparators = {
                                ':', ' ', '.'
                            };
        /// <summary>
        /// The percent sign accepted at the end of currency values.
        /// </summary>
        private char percentSign = '%';

        /// <summary>
        /// Datetime formats.
        /// </summary>
        private string[] dateTimeFormats = new string[0];
        /// <summary>
        /// Time formats.
        /// </summary>
        private string[] timeFormats = new string[0];

    }
}
