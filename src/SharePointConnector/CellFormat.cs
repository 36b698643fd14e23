using System;

namespace SharePointConnector {
  /// <summary>
  /// The cell properties a style carries, each with the bit ChangedFlags gets when it is set:
  /// alignment (1, 2, 1024, 2048), number format (4), font (8 to 64, 4096, 8192), fill (128, 256,
  /// 16384) and protection (32768). The holders (CellFormat2) give the properties their roles.
  /// </summary>
  internal class CellFormat {
    /// <summary>
    /// Shared instance with every property at its default and ChangedFlags 0.
    /// </summary>
    public static CellFormat DefaultStyle = new CellFormat();

    /// <summary>
    /// Each setter sets its own bit even when the value is unchanged. No setter here sets 512, and
    /// nothing here clears a bit.
    /// </summary>
    public int ChangedFlags;
    private int fontFamily = 0;
    private int fontCharset = 0;
    private string numberFormat = "";
    private string fontName = "";
    private double fontSize = 0;
    private int fontIndex = 0;
    private int verticalAlignment = 0;
    private string fillPattern = "";
    private string leftBorder = "";
    private int fontScheme = 0;
    private bool italic = false;
    private int underlineStyle = 0;
    private string fontColor = "";
    private string bottomBorder = "";
    private string fillName = "";

    public int GetFontFamily() { return fontFamily; }
    public void SetFontFamily(int value) { fontFamily = value; ChangedFlags |= 1; }
    public int GetFontCharset() { return fontCharset; }
    public void SetFontCharset(int value) { fontCharset = value; ChangedFlags |= 2; }
    public string GetNumberFormat() { return numberFormat; }
    public void SetNumberFormat(string value) { numberFormat = value; ChangedFlags |= 4; }
    public string GetFontName() { return fontName; }
    public void SetFontName(string value) { fontName = value; ChangedFlags |= 8; }
    public double GetFontSize() { return fontSize; }
    public void SetFontSize(double value) { fontSize = value; ChangedFlags |= 16; }
    public int GetFontIndex() { return fontIndex; }
    public void SetFontIndex(int value) { fontIndex = value; ChangedFlags |= 32; }
    public int GetVerticalAlignment() { return verticalAlignment; }
    public void SetVerticalAlignment(int value) { verticalAlignment = value; ChangedFlags |= 64; }
    public string GetFillPattern() { return fillPattern; }
    public void SetFillPattern(string value) { fillPattern = value; ChangedFlags |= 128; }
    public string GetLeftBorder() { return leftBorder; }
    public void SetLeftBorder(string value) { leftBorder = value; ChangedFlags |= 256; }
    public int GetFontScheme() { return fontScheme; }
    public void SetFontScheme(int value) { fontScheme = value; ChangedFlags |= 1024; }
    public bool IsItalic() { return italic; }
    public void SetItalic(bool value) { italic = value; ChangedFlags |= 2048; }
    public int GetUnderlineStyle() { return underlineStyle; }
    public void SetUnderlineStyle(int value) { underlineStyle = value; ChangedFlags |= 4096; }
    public string GetFontColor() { return fontColor; }
    public void SetFontColor(string value) { fontColor = value; ChangedFlags |= 8192; }
    public string GetBottomBorder() { return bottomBorder; }
    public void SetBottomBorder(string value) { bottomBorder = value; ChangedFlags |= 16384; }
    public string GetFillName() { return fillName; }
    public void SetFillName(string value) { fillName = value; ChangedFlags |= 32768; }

    /// <summary>
    /// Copies ChangedFlags too. All fields are values or strings, so the copy shares nothing that
    /// can change under it.
    /// </summary>
    public CellFormat Clone() { return (CellFormat)MemberwiseClone(); }
    /// <summary>
    /// Compares every property but not ChangedFlags, so styles reached through different setters
    /// can still match. A NaN font size equals another NaN here, since double.Equals treats them as
    /// equal.
    /// </summary>
    public bool IsSameAs(CellFormat other) {
      return other != null && object.Equals(fontFamily, other.fontFamily) && object.Equals(fontCharset, other.fontCharset) && object.Equals(numberFormat, other.numberFormat) && object.Equals(fontName, other.fontName) && object.Equals(fontSize, other.fontSize) && object.Equals(fontIndex, other.fontIndex) && object.Equals(verticalAlignment, other.verticalAlignment) && object.Equals(fillPattern, other.fillPattern) && object.Equals(leftBorder, other.leftBorder) && object.Equals(fontScheme, other.fontScheme) && object.Equals(italic, other.italic) && object.Equals(underlineStyle, other.underlineStyle) && object.Equals(fontColor, other.fontColor) && object.Equals(bottomBorder, other.bottomBorder) && object.Equals(fillName, other.fillName);
    }
  }
}
