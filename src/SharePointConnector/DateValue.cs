using System;
using System.Globalization;


namespace SharePointConnector {
    /// <summary>
    /// A wrapper of localized root date fields for use with Locale Coversion code.
    /// </summary>
    internal class DateValue {

        private DateTime value;

        /// <summary>
        /// Instances are only made through the static factories and parsers.
        /// </summary>
        private DateValue(DateTime value) {
            this.value = value;
        }

        /// <summary>
        /// Parse a Date portion from a string.
        /// @param value
        /// @return Return the parsed Date.
        /// </summary>
        public static DateValue Parse(string value) {
            // Passing the shared default cache means formats matched by any caller are tried first
            // by every later default parse.
            return ParseWithOptions(value, null, null, null, DefaultFormats);
        }

        /// <summary>
        /// Return a DateValue wrapping the given date.
        /// @param value
        /// @return
        /// </summary>
        public static DateValue FromDateTime(DateTime value) {
            return new DateValue(value);
        }

        /// <summary>
        /// Parse a Date portion from a string.
        /// @param value The string containing the data and locale data type characters.
        /// @param dateTimeFormat The specific format type to format the datetime.  If empty, the cached and listed formats are tested.
        /// @param datetimeFormats Patterns reflecting the allowed datetimes
        /// @param locale The locale used to parse the value.
        /// @return Return the parsed Date.
        /// </summary>
        internal static DateValue ParseWithOptions(string value, string dateTimeFormat, string[] dateTimeFormats, CultureInfo locale, DateFormatCache formatCache) {
            // A null locale means the current culture, not the invariant one.
            if (locale == null) {
                locale = CultureInfo.CurrentCulture;
            }
            DateValue parsedDateContainer;
            
            // All specific format.
            if (!AttributeMatcher.IsNullOrEmpty(dateTimeFormat)) {
                try {
                    if ((parsedDateContainer = DateValue.ParseExact(value, dateTimeFormat, locale)) != null) {
                        return parsedDateContainer;
                    }
                } catch (ParseException) {
                }
            }

            // Formats are tried in order: the explicit one, previously matched formats, the
            // caller's formats, then the built-in defaults.
            if ((parsedDateContainer = DateValue.ParseWithCachedFormats(value, formatCache, locale)) != null) {
                return parsedDateContainer;
            }

            // Locally defined test formats
            if (dateTimeFormats != null && dateTimeFormats.Length != 0) {
                if ((parsedDateContainer = DateValue.ParseWithFormats(value, dateTimeFormats, formatCache, locale)) != null) {
                    return parsedDateContainer;
                }
            }

            string[] globalFormats = formatCache.GetFormats();
            if (globalFormats != null && globalFormats.Length != 0) {
                if ((parsedDateContainer = DateValue.ParseWithFormats(value, globalFormats, formatCache, locale)) != null) {
                    return parsedDateContainer;
                }
            }

            // Failing every format throws; this method never returns null.
            throw new ParseException("", "Error parsing Date value [" + value + "].");
        }

        /// <summary>
        /// Parse a Date portion from a string.
        /// @param value The string containing the data and locale data type characters.
        /// @param dateTimeFormat The specific format type to format the datetime.
        /// @param locale The locale used to parse the value.
        /// @return Return the parsed Date.
        /// @throws ParseException Throws this exception if there are any errors parsing the Date portion.
        /// </summary>
        private static DateValue ParseExact(string value, string dateTimeFormat, CultureInfo locale) {
            DateTime parsed;
            if (!TryParse(value, dateTimeFormat, locale, out parsed)) {
                throw new ParseException("", "Error parsing Date value [" + value + "].");
            }
            return new DateValue(parsed);
        }

        private static DateValue ParseWithCachedFormats(string value, DateFormatCache formatCache, CultureInfo locale) {
            for (DateFormatCache.FormatNode node = formatCache.GetHead(); node != null; node = node.Next) {
                string format = node.Format;
                DateTime parsed;
                if (TryParse(value, format, locale, out parsed)) {
                    return new DateValue(parsed);
                }
            }
            return null;
        }

        private static DateValue ParseWithFormats(string value, string[] formats, DateFormatCache formatCache, CultureInfo locale) {
            string format = null;
            DateTime parsed;
            for (int i = 0; formats != null && i < formats.Length; i++) {
                format = formats[i];
                if (TryParse(value, format, locale, out parsed)) {
                    // A format that matches is added to the front of the cache so that the next
                    // value tries it first.
                    formatCache.AddFormat(format);
                    return new DateValue(parsed);
                }
            }
            return null;
        }

        private static bool TryParse(string value, string format, CultureInfo locale, out DateTime parsed) {
            // Exact parsing in the given culture treats values without an offset as local time.
            if (!DateTime.TryParseExact(value, format, locale, DateTimeStyles.AssumeLocal, out parsed)){
                return false;
            }
            return true;
        }
       
        /// <summary>
        /// Get the year from this container's date.
        /// @return
        /// </summary>
        public int GetYear() {
            return this.value.Year;
        }

        /// <summary>
        /// Get the month from this container's date.
        /// @return
        /// </summary>
        public int GetMonth() {
            return this.value.Month;
        }

        /// <summary>
        /// Get the day-of-month from this container's date.
        /// @return
        /// </summary>
        public int GetDay() {
            return this.value.Day;
        }

        /// <summary>
        /// Return the underlying date object.
        /// @return The underlying date object.
        /// </summary>
        public virtual DateTime ToDateTime() {
            return this.value;
        }

        /// <summary>
        /// Compares the dates of two DateValue objects.
        /// @param containerCompare  the DateValue to compare to.
        /// @return  -1 if this DateValue is less than containerCompare
        /// @return  0 if this DateValue is equal to containerCompare
        /// @return  1 if this DateValue is greater than containerCompare
        /// </summary>
        public int CompareTo(DateValue containerCompare) {
            // Only year, month and day are compared, so two values on the same day compare equal
            // whatever their times.
            if (this.GetYear() != containerCompare.GetYear()) {
                if (this.GetYear() < containerCompare.GetYear()) {
                    return -1;
                }
                return 1;
            }
            if (this.GetMonth() != containerCompare.GetMonth()) {
                if (this.GetMonth() < containerCompare.GetMonth()) {
                    return -1;
                }
                return 1;
            }
            if (this.GetDay() < containerCompare.GetDay()) {
                return -1;
            }
            if (this.GetDay() != containerCompare.GetDay()) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Formats the date of this DateValue with the given format.
        /// @param format  the format to format the date as.
        /// @return  the formatted date.
        /// </summary>
        public string Format(string format) {
            // Formatting uses the current culture because no provider is passed.
            return this.value.ToString(format);
        }

        /// <summary>
        /// One cache is shared by every default parse and grows each time a format matches.
        /// </summary>
        private static DateFormatCache DefaultFormats = new DateFormatCache();
    }
}
