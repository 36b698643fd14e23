namespace SharePointConnector {
    /**
     * A cache repository for formats.  This class is used during text-based parsing of
     * data to keep the detected format type of each field and to test string values
     * against these formats.
     */
    internal class ColumnTypeRegistry {

        /// <summary>
        /// Detectors are keyed by field name; names keeps the order in which fields were first
        /// seen, which the map does not provide.
        /// </summary>
        private ValueMap<string, TypeDetector> detectors;
        private ItemList<string> names;
        private DetectionOptions options;

        /**
         * Constructs a new default format space.
         */
        public ColumnTypeRegistry() : this(new DetectionOptions())
        {
        }

        /**
         * Constructs a new format space that uses the options specified.
         * @param options
         */
        public ColumnTypeRegistry(DetectionOptions options)
        {
            this.detectors = new ValueMap<string, TypeDetector>();
            this.names = new ItemList<string>();
            this.options = options;
        }

        /**
         * Returns the list of all format entries.
         * @return a dictionary of all format entries.
         */
        public ValueMap<string, TypeDetector> GetDetectors()
        {
            // This returns the live map, so callers' changes affect the registry.
            return this.detectors;
        }

        /**
         * The format keys in the order they were first seen.
         * @return The ordering of the format keys.
         */
        public ItemList<string> GetNames()
        {
            return this.names;
        }

        /**
         * Returns the current format type for the specified field name
         * if one has already been detected, otherwise it returns "unknown".
         * @param fieldName The field name.
         * @return The format type.
         */
        public string GetTypeName(string fieldName)
        {
            // A field that has never been detected reports "unknown" rather than throwing.
            if (this.detectors.ContainsKey(fieldName))
            {
                return this.detectors.D(fieldName).GetTypeName();
            }
            return "unknown";
        }

        /**
         * Returns the maximum length for this field's format type.
         * @param fieldName The field name.
         * @return The maximum length of any value detected for the field, or -1 if the field is unknown.
         */
        public int GetSize(string fieldName)
        {
            if (this.detectors.ContainsKey(fieldName))
            {
                return this.detectors.D(fieldName).GetSize();
            }
            return -1;
        }

        /**
         * Set the format type for a particular field name.
         * @param fieldName The field name.
         * @param value The proposed format value.
         * @return The format type that matched the format value.
         */
        public string DetectType(string fieldName, string value)
        {
            // Every later value for a known field refines that field's existing detector, so a
            // column's type only narrows as more samples arrive.
            if (this.detectors.ContainsKey(fieldName))
            {
                return this.detectors.D(fieldName).Detect(value);
            }
            // The first value for a field creates its detector with the shared options and records
            // the field's position in the name order.
            var detector = new TypeDetector(fieldName, this.options);
            var type = detector.Detect(value);
            this.detectors.MI(fieldName, detector);
            this.names.Add(fieldName);
            return type;
        }
    }
}
