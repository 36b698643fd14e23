namespace SharePointConnector {
    /// <summary>
    /// The options that control which data types are detected from text values.
    /// </summary>
    internal class DetectionOptions {
        /// <summary>
        /// Whether numbers with an exponent are treated as decimals.
        /// </summary>
        public bool DetectDecimal;
        /// <summary>
        /// Whether a trailing percent sign is accepted in currency values.
        /// </summary>
        public bool AllowPercent;
        /// <summary>
        /// Whether to track the length of the longest value.
        /// </summary>
        public bool TrackLength;
        /// <summary>
        /// How to treat things that look like booleans.
        /// </summary>
        public bool DetectBoolean = true;
        /// <summary>
        /// How to treat things that look like currency.
        /// </summary>
        public bool DetectCurrency = true;
        /// <summary>
        /// How to treat things that look like dates.
        /// </summary>
        public bool DetectDate = true;
        /// <summary>
        /// How to treat things that look like datetimes.
        /// </summary>
        public bool DetectDateTime = true;
        /// <summary>
        /// How to treat things that look like times.
        /// </summary>
        public bool DetectTime = true;
        /// <summary>
        /// How to treat things that look like doubles.
        /// </summary>
        public bool DetectDouble = true;
        /// <summary>
        /// How to treat things that look like integers.
        /// </summary>
        public bool DetectInteger = true;
        /// <summary>
        /// How to treat things that look like longs.
        /// </summary>
        public bool DetectLong = true;
        /// <summary>
        /// The culture used to parse values; empty means the invariant culture.
        /// </summary>
        public string CultureName = "";
        /// <summary>
        /// Datetime formats.
        /// </summary>
        public string[] DateTimeFormats = new string[0];
        /// <summary>
        /// Time formats.
        /// </summary>
        public string[] TimeFormats = new string[0];
        /// <summary>
        /// Passed to the date parser when testing datetime values.
        /// </summary>
        public bool StrictParsing = true;

        /// <summary>
        /// Every type starts enabled except decimal detection, percent signs and length tracking.
        /// </summary>
        public DetectionOptions() {
        }
    }
}
