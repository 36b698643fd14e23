/*
 * Holds the ids and colour texts that make up one cell style, with a flags word that CellFormat2
 * raises when its setters write a field. Clone copies every field except flags, so a copy starts
 * with flags 0, and SameAs compares every field except flags.
 */
using System;namespace SharePointConnector{
    internal class StyleRecord
    {
        public int fontId;
        public int fillId;
        public int borderId;
        public int numberFormatId;
        public int alignmentFlags;
        public int protectionFlags;
        public int flags;
        public static StyleRecord Default = new StyleRecord();
        /// <summary>
        /// Each colour starts as empty auto, indexed, rgb, tint and theme entries, so two records
        /// whose colours were never set compare equal.
        /// </summary>
        public string ForegroundColor = "auto=;indexed=;rgb=;tint=;theme=";
        public string BackgroundColor = "auto=;indexed=;rgb=;tint=;theme=";
        public string TopBorderColor = "auto=;indexed=;rgb=;tint=;theme=";
        public string BottomBorderColor = "auto=;indexed=;rgb=;tint=;theme=";
        public string FontColor = "auto=;indexed=;rgb=;tint=;theme=";
        public string LeftBorderColor = "auto=;indexed=;rgb=;tint=;theme=";
        public StyleRecord Clone()
        {
            StyleRecord copy = new StyleRecord();
            copy.ForegroundColor = this.ForegroundColor;
            copy.fontId = this.fontId;
            copy.BackgroundColor = this.BackgroundColor;
            copy.fillId = this.fillId;
            copy.TopBorderColor = this.TopBorderColor;
            copy.borderId = this.borderId;
            copy.BottomBorderColor = this.BottomBorderColor;
            copy.numberFormatId = this.numberFormatId;
            copy.FontColor = this.FontColor;
            copy.alignmentFlags = this.alignmentFlags;
            copy.LeftBorderColor = this.LeftBorderColor;
            copy.protectionFlags = this.protectionFlags;
            return copy;
        }
        public bool SameAs(StyleRecord other)
        {
            // Colours are compared by calling Equals on this record's fields, so those fields must
            // be non-null here.
            return this.fontId == other.fontId && this.ForegroundColor.Equals(other.ForegroundColor) && this.fillId == other.fillId && this.BackgroundColor.Equals(other.BackgroundColor) && this.borderId == other.borderId && this.TopBorderColor.Equals(other.TopBorderColor) && this.numberFormatId == other.numberFormatId && this.BottomBorderColor.Equals(other.BottomBorderColor) && this.FontColor.Equals(other.FontColor) && this.alignmentFlags == other.alignmentFlags && this.LeftBorderColor.Equals(other.LeftBorderColor) && this.protectionFlags == other.protectionFlags;
        }
    }
}
