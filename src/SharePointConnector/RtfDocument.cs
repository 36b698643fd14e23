using System;

namespace SharePointConnector {
    /// <summary>
    /// Holds rich-text run attributes keyed as name_index, such as t_0 and rFont_0, and turns them
    /// into RTF.
    /// </summary>
    internal class RtfDocument {
        public RtfDocument(int codePage) { 
            this.codePage = codePage; 
        }
        /// <summary> Translates the composite font data into a string as per RTF 
        /// definition.. </summary>
        /// <returns> A string as per RTF specification representing the compsite 
        /// font. </returns>
        public string BuildRtf() {
            // The RTF is built once and cached; later changes to properties do not show until
            // rtfCache is cleared.
            if (rtfCache == null && properties != null) {
                int count = -1;
                if (properties.ContainsKey("count")) {
                    count = ParseInt((string)properties.Get("count"), -1);
                }
                // The count entry holds the last run index, since the loop includes it. With count
                // 2, runs 0, 1 and 2 are written. No count entry means null is returned.
                if (count >= 0) {
                    RtfWriter writer = new RtfWriter(this.codePage);
                    for (int index = 0; index <= count; index++) {
                        string fontName = GetValue(properties, "rFont_" + index, null);
                        int fontIndex = -1;
                        // A missing charset becomes -1 for the run text, so the run falls back to
                        // the document code page.
                        int charset = ParseInt((string)GetValue(properties, "charset_" + index, null), -1);
                        if (fontName != null) {
                            // For the font table a missing charset is read as 0 instead, which
                            // there means the default charset.
                            fontIndex = writer.AddFont(fontName, ParseInt((string)GetValue(properties, "charset_" + index, null), 0));
                        }
                        string color = GetValue(properties, "color_rgb_" + index, null);
                        int colorIndex = -1;
                        if (color != null) {
                            // Keeps only the low 24 bits, so a leading alpha byte is dropped. For
                            // FF102030 this gives red 16, green 32, blue 48.
                            int rgb = (int)(AttributeMatcher.yg(color) & (long)unchecked((int)0xFFFFFF));
                            colorIndex = writer.AddColor(rgb >> 16 & unchecked((int)0xFF), rgb >> 8 & unchecked((int)0xFF), rgb & unchecked((int)0xFF));
                        }
                        writer.AppendRun(GetValue(properties, "t_" + index, null), fontIndex, colorIndex, charset, ParseInt((string)GetValue(properties, "sz_" + index, null), 0), ParseBool((string)GetValue(properties, "b_" + index, null), false), ParseBool((string)GetValue(properties, "i_" + index, null), false), ParseBool((string)GetValue(properties, "strike_" + index, null), false), ParseBool((string)GetValue(properties, "outline_" + index, null), false), ParseBool((string)GetValue(properties, "shadow_" + index, null), false), GetValue(properties, "u_" + index, null), GetValue(properties, "vertAlign_" + index, null));
                    }
                    rtfCache = writer.Build();
                }
            }
            return rtfCache;
        }
        protected internal string rtfCache;
        /// <summary> A map of attributes and their corresponding values as parsed. </summary>
        protected internal PropertyDictionary properties = new PropertyDictionary();
        public string text = "";
        private int codePage;
        private string GetValue(PropertyDictionary values, string key, string defaultValue) {
            if (values.ContainsKey(key)) {
                return (string)values.Get(key);
            }
            return defaultValue;
        }
        /// <summary> Translates a character string value to a corresponding 
        /// boolean. </summary>
        /// <param name="value"> A character string representing a boolean. </param>
        /// <param name="defaultValue"> The default boolean to be returned if the parameter 
        /// value was not parsable. </param>
        /// <returns> The character string translated to a boolean. </returns>
        /// <exception cref="System.Exception"> On error. </exception>
        private bool ParseBool(string value, bool defaultValue) {
            if (value == null || value.Equals("")) {
                return defaultValue;
            }
            if (value.ToUpper().Equals("TRUE")) {
                return true;
            }
            if (value.ToUpper().Equals("FALSE")) {
                return false;
            }
            // Only TRUE and FALSE in any case are accepted; any other text throws.
            throw new Exception("Error parsing boolean value [" + value + "].");
        }
        private int ParseInt(string value, int defaultValue) {
            if (value == null || value.Equals("")) {
                return defaultValue;
            }
            int result;
            if (!int.TryParse(value, out result))
            {
                // Non-numeric text throws rather than falling back to the default.
                throw new System.Exception("Error parsing long value [" + value + "].");
            }
            return result;
        }
    }
}
