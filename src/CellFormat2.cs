/*
 * Pairs a CellFormat with a StyleRecord and exposes both through get and set methods that forward
 * to one part or the other. Setters that write the StyleRecord also raise bit 512 in its flags.
 * Setters routed to the CellFormat leave those flags alone. GetCombinedFlags therefore reflects
 * StyleRecord writes alongside whatever the CellFormat reports as ChangedFlags. Clone builds fresh
 * copies of both parts, and IsEqualTo compares them part by part.
 */
using System;namespace SharePointConnector{
    internal class CellFormat2
    {
        private CellFormat properties;
        private StyleRecord style;
        /// <summary>
        /// One shared instance built with default parts, so a setter called on it changes what
        /// every user of Empty sees.
        /// </summary>
        public static CellFormat2 Empty = new CellFormat2();
        public CellFormat2()
        {
            this.properties = new CellFormat();
            this.style = new StyleRecord();
        }
        public CellFormat2(CellFormat properties, StyleRecord style)
        {
            // Null arguments are swapped for fresh defaults, so neither field is null after either
            // constructor runs.
            this.properties = ((properties == null) ? new CellFormat() : properties);
            this.style = ((style == null) ? new StyleRecord() : style);
            // This tests the argument, not the field. A supplied style record has its flags
            // overwritten with 512, dropping any other bits it carried, while a defaulted one
            // keeps its initial flags.
            if (style != null)
            {
                this.style.flags = 512;
            }
        }
        public CellFormat GetProperties()
        {
            return this.properties;
        }
        public StyleRecord GetStyleRecord()
        {
            return this.style;
        }
        public int GetCombinedFlags()
        {
            // Bitwise OR of both sources: ChangedFlags 3 with style flags 512 gives 515.
            return this.properties.ChangedFlags | this.style.flags;
        }
        public int GetOutlineLevel()
        {
            // This and the other CellFormat pairs below are plain pass-throughs and do no
            // conversion or validation of their own.
            return this.properties.GetFontFamily();
        }
        public int GetGroupCount()
        {
            return this.properties.GetFontCharset();
        }
        public void SetOutlineLevel(int value)
        {
            this.properties.SetFontFamily(value);
        }
        public void SetGroupCount(int value)
        {
            this.properties.SetFontCharset(value);
        }
        public string GetLabel()
        {
            return this.properties.GetLeftBorder();
        }
        public void SetLabel(string value)
        {
            this.properties.SetLeftBorder(value);
        }
        public string GetDefaultText()
        {
            return this.style.BottomBorderColor;
        }
        public void SetDefaultText(string value)
        {
            this.style.BottomBorderColor = value;
            // Raising 512 here, as in every StyleRecord setter, is what lets GetCombinedFlags see
            // that the style part was written; the CellFormat setters never touch this flag.
            this.style.flags |= 512;
        }
        public int GetNumberFormatId()
        {
            return this.style.numberFormatId;
        }
        public void SetNumberFormatId(int value)
        {
            this.style.numberFormatId = value;
            this.style.flags |= 512;
        }
        public int GetPriority()
        {
            return this.properties.GetFontIndex();
        }
        public void SetPriority(int value)
        {
            this.properties.SetFontIndex(value);
        }
        public string GetTitle()
        {
            return this.properties.GetFontName();
        }
        public void SetTitle(string value)
        {
            this.properties.SetFontName(value);
        }
        public double GetScale()
        {
            return this.properties.GetFontSize();
        }
        public void SetScale(double value)
        {
            this.properties.SetFontSize(value);
        }
        public string GetDescription()
        {
            return this.properties.GetFontColor();
        }
        public void SetDescription(string value)
        {
            this.properties.SetFontColor(value);
        }
        public int GetOrder()
        {
            return this.properties.GetVerticalAlignment();
        }
        public void SetOrder(int value)
        {
            this.properties.SetVerticalAlignment(value);
        }
        public string GetComment()
        {
            return this.properties.GetBottomBorder();
        }
        public void SetComment(string value)
        {
            this.properties.SetBottomBorder(value);
        }
        public string GetFormat()
        {
            return this.properties.GetFillPattern();
        }
        public void SetFormat(string value)
        {
            this.properties.SetFillPattern(value);
        }
        public string GetForegroundColor()
        {
            return this.style.ForegroundColor;
        }
        public void SetForegroundColor(string value)
        {
            this.style.ForegroundColor = value;
            this.style.flags |= 512;
        }
        public int GetFontId()
        {
            return this.style.fontId;
        }
        public void SetFontId(int value)
        {
            this.style.fontId = value;
            this.style.flags |= 512;
        }
        public string GetValue()
        {
            return this.properties.GetNumberFormat();
        }
        public void SetValue(string value)
        {
            this.properties.SetNumberFormat(value);
        }
        public string GetBackgroundColor()
        {
            return this.style.BackgroundColor;
        }
        public void SetBackgroundColor(string value)
        {
            this.style.BackgroundColor = value;
            this.style.flags |= 512;
        }
        public int GetFillId()
        {
            return this.style.fillId;
        }
        public void SetFillId(int value)
        {
            this.style.fillId = value;
            this.style.flags |= 512;
        }
        public int GetRevisionCount()
        {
            return this.properties.GetFontScheme();
        }
        public void SetRevisionCount(int value)
        {
            this.properties.SetFontScheme(value);
        }
        public string GetTopBorderColor()
        {
            return this.style.TopBorderColor;
        }
        public void SetTopBorderColor(string value)
        {
            this.style.TopBorderColor = value;
            this.style.flags |= 512;
        }
        public int GetBorderId()
        {
            return this.style.borderId;
        }
        public void SetBorderId(int value)
        {
            this.style.borderId = value;
            this.style.flags |= 512;
        }
        public bool IsHidden()
        {
            return this.properties.IsItalic();
        }
        public void SetHidden(bool value)
        {
            this.properties.SetItalic(value);
        }
        public void SetCapacity(int value)
        {
            this.properties.SetUnderlineStyle(value);
        }
        public int GetCount()
        {
            return this.properties.GetUnderlineStyle();
        }
        public string GetKind()
        {
            return this.properties.GetFillName();
        }
        public void SetKindName(string value)
        {
            this.properties.SetFillName(value);
        }
        public CellFormat2 Clone()
        {
            // The parameterless constructor creates default parts, which the initializer then
            // replaces with clones. StyleRecord.Clone copies no flags, so the cloned style starts
            // with flags 0 even when the source had 512.
            return new CellFormat2
            {
                properties = this.properties.Clone(),
                style = this.style.Clone()
            };
        }
        public bool IsEqualTo(CellFormat2 other)
        {
            // A null argument gives false; otherwise both parts must match. StyleRecord.SameAs
            // ignores flags, so two formats that differ only in flags compare equal.
            return !(other == null) && this.properties.IsSameAs(other.properties) && this.style.SameAs(other.style);
        }
    }
}
