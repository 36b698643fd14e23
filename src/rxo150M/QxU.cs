/*
 * Reads a SpreadsheetML stylesheet through the two handler overrides c and I, building tables of
 * fonts, fills, borders, number formats and cell formats. The field section records which
 * container is open, and it decides which table each element's attributes go into. XX turns a cell
 * format index into a QYz style, and XB turns a QYz style back into an index, adding font, fill,
 * border and number format entries as needed. J seeds a default entry set when there are no cell
 * formats, and p writes the tables and the kept raw XML back out as one styleSheet string. The
 * cellStyles element is handled only after fonts, fills, borders and numFmts have been read,
 * because it reads those tables to build defaultStyle.
 */
using System;

namespace rxo150M
{
    internal sealed class QxU : Qae
    {
        /// <summary>
        /// Values for section. The border-side values 7 to 10 are entered only from SectionBorders,
        /// and each returns to SectionBorders when its matching side closes.
        /// </summary>
        private const int SectionNone = 0;
        private const int SectionCellStyleXfs = 1;
        private const int SectionCellXfs = 2;
        private const int SectionBorders = 3;
        private const int SectionFonts = 4;
        private const int SectionFills = 5;
        private const int SectionNumFmts = 6;
        private const int SectionLeftBorder = 7;
        private const int SectionRightBorder = 8;
        private const int SectionTopBorder = 9;
        private const int SectionBottomBorder = 10;

        /// <summary>
        /// One color is held as a single string with five slots filled from the auto, indexed, rgb,
        /// tint and theme attributes, in that order.
        /// </summary>
        private const string ColorFormat = "auto={0};indexed={1};rgb={2};tint={3};theme={4}";
        /// <summary>
        /// This is ColorFormat with all five slots empty. CreateFill compares colors against it to
        /// tell whether any color was set.
        /// </summary>
        private const string NoColor = "auto=;indexed=;rgb=;tint=;theme=";

        private int section = 0;
        /// <summary>
        /// Holds the xf entries from cellStyleXfs, in the order read. Entry 0 is the source of
        /// defaultStyle.
        /// </summary>
        private QBz cellStyleFormats = new QBz();
        /// <summary>
        /// XX keeps the style of the last index it resolved here. A repeat call for the same index
        /// skips the table lookups.
        /// </summary>
        private int cachedStyleIndex = -1;
        private QYz cachedStyle = null;
        /// <summary>
        /// XB keeps the last style it converted and the index it got. A repeat call with a matching
        /// style returns the index without creating a new format.
        /// </summary>
        private int lastFormatIndex = -1;
        private QYz lastFormatStyle = null;
        private Qxm fonts = new Qxm();
        private Qxf numberFormats = new Qxf();
        private Qxk fills = new Qxk();
        private Qxx cellFormats = new Qxx();
        private QxG borders = new QxG();

        /// <summary>
        /// These objects are allocated in c and filled in I, and they are set back to null once
        /// they are stored in their tables.
        /// </summary>
        private Qxc currentFont;
        private QxV currentFill;
        private QxY currentBorder;
        private QxH currentFormat;
        /// <summary>
        /// Built from the first cellStyleXfs entry when cellStyles is handled. It stays null if no
        /// such entry exists or if the built style passes the te test against QYz.bmq.
        /// </summary>
        private QYz defaultStyle;

        /// <summary>
        /// These hold the text of elements this class does not model, so that p can write them back
        /// unchanged.
        /// </summary>
        private string colorsXml;
        private string cellStylesXml;
        private string dxfsXml;
        private string tableStylesXml;
        private string extensionsXml;

        /// <summary>
        /// Maps a format code to a category name. The keys are stored XML-escaped (&amp;quot;,
        /// &amp;lt;), so a lookup has to pass the code in that escaped form.
        /// </summary>
        private static QLi<string, string> formatCategories = new QLi<string, string>();

        /// <summary>
        /// Maps a number format id, held as a string, to its format code. These are the ids
        /// SpreadsheetML gives a fixed meaning without a numFmt element.
        /// </summary>
        private static QLi<string, string> builtInFormats = new QLi<string, string>();

        /// <summary>
        /// C sets this back to 200, the same value it starts with.
        /// </summary>
        public static int bqr = 200;

        /// <summary>
        /// Both tables are static, so they are filled once for the type and shared by every
        /// instance.
        /// </summary>
        static QxU()
        {
            LoadBuiltInFormats();
            LoadFormatCategories();
        }

        private static void LoadBuiltInFormats()
        {
            builtInFormats.x();

            // Id 0 has an empty code, which formatCategories lists as General.
            builtInFormats.D("0", "");
            builtInFormats.D("1", "0");
            builtInFormats.D("2", "0.00");
            builtInFormats.D("3", "#,##0");
            builtInFormats.D("4", "#,##0.00");
            builtInFormats.D("9", "0%");
            builtInFormats.D("10", "0.00%");
            builtInFormats.D("11", "0.00E+00");
            builtInFormats.D("12", "# ?/?");
            builtInFormats.D("13", "# ??/??");
            builtInFormats.D("14", "m/d/yyyy");
            builtInFormats.D("15", "d-mmm-yy");
            builtInFormats.D("16", "d-mmm");
            builtInFormats.D("17", "mmm-yy");
            builtInFormats.D("18", "h:mm AM/PM");
            builtInFormats.D("19", "h:mm:ss AM/PM");
            builtInFormats.D("20", "h:mm");
            builtInFormats.D("21", "h:mm:ss");
            builtInFormats.D("22", "m/d/yyyy h:mm");
            builtInFormats.D("37", "#,##0_);(#,##0)");
            builtInFormats.D("38", "#,##0_);[Red](#,##0)");
            builtInFormats.D("39", "#,##0.00_);(#,##0.00)");
            builtInFormats.D("40", "#,##0.00_);[Red](#,##0.00)");
            builtInFormats.D("45", "mm:ss");
            builtInFormats.D("46", "[h]:mm:ss");
            builtInFormats.D("47", "mm:ss.0");
            builtInFormats.D("48", "##0.0E+0");
            builtInFormats.D("49", "@");
        }

        private static void LoadFormatCategories()
        {
            formatCategories.x();

            // Both the empty code and "0" are classed as General, so an id-0 format and a literal
            // "0" code give the same category.
            formatCategories.D("", "General");
            formatCategories.D("0", "General");
            formatCategories.D("0.00%", "Percentage");
            formatCategories.D("0.00E+00", "Scientific");
            formatCategories.D("# ?/?", "Fraction");
            formatCategories.D("# ??/??", "Fraction");
            formatCategories.D("m/d/yyyy", "Date&Time");
            formatCategories.D("d-mmm-yy", "Date&Time");
            formatCategories.D("d-mmm", "Date&Time");
            formatCategories.D("0.00;[Red]0.00", "Number");
            formatCategories.D("0.00_);\\(0.00\\)", "Number");
            formatCategories.D("0.00_);[Red]\\(0.00\\)", "Number");
            formatCategories.D("#,##0.00;[Red]#,##0.00", "Number");
            // The quotes in the currency codes are kept as &quot; because codes are compared in
            // their escaped form.
            formatCategories.D("&quot;$&quot;#,##0.00", "Currency");
            formatCategories.D("&quot;$&quot;#,##0.00;[Red]&quot;$&quot;#,##0.00", "Currency");
            formatCategories.D("mmm-yy", "Date&Time");
            formatCategories.D("[$-F800]dddd\\,\\ mmmm\\ dd\\,\\ yyyy", "Date&Time");
            formatCategories.D("m/d;@", "Date&Time");
            formatCategories.D("m/d/yy;@", "Date&Time");
            formatCategories.D("mm/dd/yy;@", "Date&Time");
            formatCategories.D("[$-409]d\\-mmm;@", "Date&Time");
            formatCategories.D("[$-409]d\\-mmm\\-yy;@", "Date&Time");
            formatCategories.D("[$-409]mmm\\-yy;@", "Date&Time");
            formatCategories.D("[$-409]mmmm\\-yy;@", "Date&Time");
            formatCategories.D("[$-409]mmmm\\ d\\,\\ yyyy;@", "Date&Time");
            formatCategories.D("[$-409]m/d/yy\\ h:mm\\ AM/PM;@", "Date&Time");
            formatCategories.D("h:mm AM/PM", "Date&Time");
            formatCategories.D("h:mm:ss AM/PM", "Date&Time");
            formatCategories.D("h:mm", "Date&Time");
            formatCategories.D("m/d/yy\\ h:mm;@", "Date&Time");
            formatCategories.D("[$-409]mmmmm;@", "Date&Time");
            formatCategories.D("[$-409]mmmmm\\-yy;@", "Date&Time");
            formatCategories.D("m/d/yyyy;@", "Date&Time");
            formatCategories.D("[$-409]d\\-mmm\\-yyyy;@", "Date&Time");
            formatCategories.D("[$-F400]h:mm:ss\\ AM/PM", "Date&Time");
            formatCategories.D("h:mm;@", "Date&Time");
            formatCategories.D("[$-409]h:mm\\ AM/PM;@", "Date&Time");
            formatCategories.D("h:mm:ss;@", "Date&Time");
            formatCategories.D("[$-409]h:mm:ss\\ AM/PM;@", "Date&Time");
            formatCategories.D("mm:ss.0;@", "Date&Time");
            formatCategories.D("[h]:mm:ss;@", "Date&Time");
            formatCategories.D("[$-40C]d\\-mmm;@", "Date&Time");
            formatCategories.D("#\\ ???/???", "Fraction");
            formatCategories.D("#\\ ?/2", "Fraction");
            formatCategories.D("#\\ ?/4", "Fraction");
            formatCategories.D("#\\ ?/8", "Fraction");
            formatCategories.D("#\\ ??/16", "Fraction");
            formatCategories.D("#\\ ?/10", "Fraction");
            formatCategories.D("#\\ ??/100", "Fraction");
            formatCategories.D("00000", "Special");
            formatCategories.D("0.00", "Number");
            formatCategories.D("00000\\-0000", "Special");
            // The < in this conditional phone-number code is likewise kept as &lt;.
            formatCategories.D("[&lt;=9999999]###\\-####;\\(###\\)\\ ###\\-####", "Special");
            formatCategories.D("000\\-00\\-0000", "Special");
            formatCategories.D("h:mm:ss", "Date&Time");
            formatCategories.D("m/d/yyyy h:mm", "Date&Time");
            formatCategories.D("#,##0", "Number");
            formatCategories.D("#,##0_);(#,##0)", "Number");
            formatCategories.D("#,##0_);[Red](#,##0)", "Number");
            formatCategories.D("#,##0.00_);(#,##0.00)", "Number");
            formatCategories.D("#,##0.00", "Number");
            formatCategories.D("#,##0.00_);[Red](#,##0.00)", "Number");
            formatCategories.D("_(* #,##0_);_(* \\(#,##0\\);_(* &quot;-&quot;_);_(@_)", "Number");
            formatCategories.D("_(&quot;$&quot;* #,##0_);_(&quot;$&quot;* \\(#,##0\\);_(&quot;$&quot;* &quot;-&quot;_);_(@_)", "Currency");
            formatCategories.D("_(* #,##0.00_);_(* \\(#,##0.00\\);_(* &quot;-&quot;??_);_(@_)", "Number");
            formatCategories.D("_(&quot;$&quot;* #,##0.00_);_(&quot;$&quot;* \\(#,##0.00\\);_(&quot;$&quot;* &quot;-&quot;??_);_(@_)", "Currency");
            formatCategories.D("mm:ss", "Date&Time");
            formatCategories.D("[h]:mm:ss", "Date&Time");
            formatCategories.D("mm:ss.0", "Date&Time");
            formatCategories.D("##0.0E+0", "Scientific");
            formatCategories.D("@", "Text");
            formatCategories.D("&quot;$&quot;#,##0_);\\(&quot;$&quot;#,##0\\)", "Currency");
            formatCategories.D("&quot;$&quot;#,##0_);[Red]\\(&quot;$&quot;#,##0\\)", "Currency");
            formatCategories.D("&quot;$&quot;#,##0.00_);\\(&quot;$&quot;#,##0.00\\)", "Currency");
            formatCategories.D("&quot;$&quot;#,##0.00_);[Red]\\(&quot;$&quot;#,##0.00\\)", "Currency");
            formatCategories.D("&quot;¥&quot;#,##0.00", "Currency");
            formatCategories.D("0%", "Percentage");
            formatCategories.D("[$-409]dd\\-mmm\\-yy;@", "Date&Time");
            formatCategories.D("0.0000", "Number");
            formatCategories.D("0.0", "Number");
            formatCategories.D("0.000", "Number");
            formatCategories.D("0.00000", "Number");
            formatCategories.D("0.000000", "Number");
            formatCategories.D("0.0000000", "Number");
            formatCategories.D("0.00000000", "Number");
            formatCategories.D("&quot;$&quot;#,##0.00;\\-&quot;$&quot;#,##0.00", "Currency");
            formatCategories.D("\\$#,##0_);\\(\\$#,##0\\)", "Currency");
            formatCategories.D("\\$#,##0_);[Red]\\(\\$#,##0\\)", "Currency");
            formatCategories.D("\\$#,##0.00_);[Red]\\(\\$#,##0.00\\)", "Currency");
            formatCategories.D("#,##0_-\\ &quot;\\&quot;;#,##0\\-\\ &quot;\\&quot;", "Currency");
            formatCategories.D("#,##0_-\\ &quot;\\&quot;;[Red]#,##0\\-\\ &quot;\\&quot;", "Currency");
            formatCategories.D("#,##0.00_-\\ &quot;\\&quot;;#,##0.00\\-\\ &quot;\\&quot;", "Currency");
            formatCategories.D("#,##0.00_-\\ &quot;\\&quot;;[Red]#,##0.00\\-\\ &quot;\\&quot;", "Currency");
            formatCategories.D("###.#", "Number");
        }

        /// <summary>
        /// Returns the code for a built-in id. It returns null when the D test on the id fails,
        /// which differs from Xv's fallback of "Unknown".
        /// </summary>
        public static string Xg(string formatId)
        {
            return builtInFormats.D(formatId) ? builtInFormats.M(formatId) : null;
        }

        /// <summary>
        /// Finds the built-in id for a format code. The loop scans the ids from builtInFormats.U()
        /// and returns the first whose M entry equals formatCode. For example, "0.00%" gives "10".
        /// The result is null when the C test fails or when nothing matches.
        /// </summary>
        public static string Xu(string formatCode)
        {
            if (builtInFormats.C(formatCode))
            {
                foreach (string formatId in builtInFormats.U())
                {
                    if (builtInFormats.M(formatId).Equals(formatCode))
                    {
                        return formatId;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the category of a format code, or "Unknown" when the code is not in the table. A
        /// code passed unescaped, with a plain " instead of &amp;quot;, therefore gets "Unknown".
        /// </summary>
        public static string Xv(string formatCode)
        {
            return formatCategories.D(formatCode) ? formatCategories.M(formatCode) : "Unknown";
        }

        protected internal override void c(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (localName.Equals("cellStyleXfs"))
            {
                section = SectionCellStyleXfs;
            }
            else if (localName.Equals("cellXfs"))
            {
                section = SectionCellXfs;
            }
            else if (localName.Equals("fonts"))
            {
                section = SectionFonts;
            }
            else if (localName.Equals("fills"))
            {
                section = SectionFills;
            }
            else if (localName.Equals("borders"))
            {
                section = SectionBorders;
            }
            else if (localName.Equals("numFmts"))
            {
                section = SectionNumFmts;
            }
            else if (localName.Equals("left") && section == SectionBorders)
            {
                section = SectionLeftBorder;
            }
            else if (localName.Equals("right") && section == SectionBorders)
            {
                section = SectionRightBorder;
            }
            else if (localName.Equals("top") && section == SectionBorders)
            {
                section = SectionTopBorder;
            }
            else if (localName.Equals("bottom") && section == SectionBorders)
            {
                section = SectionBottomBorder;
            }
            else if (localName.Equals("font"))
            {
                currentFont = new Qxc();
            }
            else if (localName.Equals("fill"))
            {
                currentFill = new QxV();
            }
            else if (localName.Equals("border"))
            {
                currentBorder = new QxY();
            }
            else if (localName.Equals("xf"))
            {
                currentFormat = new QxH();
            }
            else if (localName.Equals("gradientFill") || localName.Equals("start") || localName.Equals("end")
                || localName.Equals("vertical") || localName.Equals("horizontal") || localName.Equals("diagonal")
                || localName.Equals("protection") || localName.Equals("extLst") || localName.Equals("cellStyles")
                || localName.Equals("colors") || localName.Equals("dxfs") || localName.Equals("tableStyles"))
            {
                this.r();
            }
        }

        /// <summary>
        /// Stores the object collected for a closing element into its table, or reads attributes
        /// through A into the object being built. Containers reset section to SectionNone.
        /// </summary>
        protected internal override void I(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            // This is computed before section can change, because both xf lists share the handling
            // for xf, alignment, protection and extLst.
            bool inCellFormats = section == SectionCellStyleXfs || section == SectionCellXfs;

            if (localName.Equals("cellStyleXfs") || localName.Equals("cellXfs") || localName.Equals("fonts")
                || localName.Equals("fills") || localName.Equals("borders") || localName.Equals("numFmts"))
            {
                section = SectionNone;
            }
            else if (localName.Equals("numFmt") && section == SectionNumFmts)
            {
                numberFormats.W(new QxP(A("numFmtId"), A("formatCode")));
            }
            else if (localName.Equals("font") && section == SectionFonts)
            {
                fonts.T(currentFont);
                currentFont = null;
            }
            else if (localName.Equals("sz") && section == SectionFonts)
            {
                // Font size is kept as the raw attribute text, and ApplyFont parses it later.
                currentFont.M = A("val");
            }
            else if (localName.Equals("name") && section == SectionFonts)
            {
                currentFont.R = A("val");
            }
            else if (localName.Equals("b") && section == SectionFonts)
            {
                // An empty val on b, i or strike is taken as "1", so <b/> with no attribute means
                // bold is on.
                currentFont.t = A("val").Equals("") ? "1" : A("val");
            }
            else if (localName.Equals("i") && section == SectionFonts)
            {
                currentFont.H = A("val").Equals("") ? "1" : A("val");
            }
            else if (localName.Equals("strike") && section == SectionFonts)
            {
                currentFont.I = A("val").Equals("") ? "1" : A("val");
            }
            else if (localName.Equals("vertAlign") && section == SectionFonts)
            {
                currentFont.q = A("val");
            }
            else if (localName.Equals("u") && section == SectionFonts)
            {
                // An empty val on u means "single", so <u/> gives a single underline.
                currentFont.G = A("val").Equals("") ? "single" : A("val");
            }
            else if (localName.Equals("color") && section == SectionFonts)
            {
                // Inside fonts, color is the font color. Inside a border side it is the side
                // color, handled further down.
                currentFont.l = ReadColor();
            }
            else if (section == SectionFonts
                && (localName.Equals("charset") || localName.Equals("family") || localName.Equals("outline")
                    || localName.Equals("shadow") || localName.Equals("condense") || localName.Equals("extend")
                    || localName.Equals("scheme")))
            {
                // Font children with no field of their own are appended, as base.M() text, to the
                // font's k field.
                currentFont.k += base.M();
            }
            else if (localName.Equals("fill") && section == SectionFills)
            {
                fills.A(currentFill);
                currentFill = null;
            }
            else if (localName.Equals("patternFill") && section == SectionFills)
            {
                // An empty patternType leaves V as "", and ApplyFill then skips setting a pattern.
                currentFill.V = A("patternType");
            }
            else if (localName.Equals("fgColor") && section == SectionFills)
            {
                currentFill.K = ReadColor();
            }
            else if (localName.Equals("bgColor") && section == SectionFills)
            {
                currentFill.G = ReadColor();
            }
            else if (localName.Equals("gradientFill") && section == SectionFills)
            {
                currentFill.M = base.M();
            }
            else if (localName.Equals("border") && section == SectionBorders)
            {
                if (A("diagonalDown").Equals("1"))
                {
                    currentBorder.e = true;
                }
                if (A("diagonalUp").Equals("1"))
                {
                    currentBorder.H = true;
                }
                if (A("outline").Equals("1"))
                {
                    currentBorder.p = true;
                }
                borders.r(currentBorder);
                currentBorder = null;
            }
            else if (localName.Equals("left") && section == SectionLeftBorder)
            {
                if (A("style").Length > 0)
                {
                    currentBorder.T.K = A("style");
                }
                section = SectionBorders;
            }
            else if (localName.Equals("right") && section == SectionRightBorder)
            {
                if (A("style").Length > 0)
                {
                    currentBorder.G.K = A("style");
                }
                section = SectionBorders;
            }
            else if (localName.Equals("top") && section == SectionTopBorder)
            {
                if (A("style").Length > 0)
                {
                    currentBorder.i.K = A("style");
                }
                section = SectionBorders;
            }
            else if (localName.Equals("bottom") && section == SectionBottomBorder)
            {
                if (A("style").Length > 0)
                {
                    currentBorder.v.K = A("style");
                }
                section = SectionBorders;
            }
            else if (section == SectionBorders
                && (localName.Equals("start") || localName.Equals("end") || localName.Equals("vertical") || localName.Equals("horizontal")))
            {
                currentBorder.h += base.M();
            }
            else if (localName.Equals("diagonal") && section == SectionBorders && !base.M().Trim().Equals("<diagonal/>"))
            {
                currentBorder.h += base.M();
            }
            else if (localName.Equals("color") && section == SectionLeftBorder)
            {
                currentBorder.T.e = ReadColor();
            }
            else if (localName.Equals("color") && section == SectionRightBorder)
            {
                currentBorder.G.e = ReadColor();
            }
            else if (localName.Equals("color") && section == SectionTopBorder)
            {
                currentBorder.i.e = ReadColor();
            }
            else if (localName.Equals("color") && section == SectionBottomBorder)
            {
                currentBorder.v.e = ReadColor();
            }
            else if (localName.Equals("xf") && inCellFormats)
            {
                currentFormat.r = A("numFmtId");
                currentFormat.e = A("fontId");
                currentFormat.p = A("fillId");
                currentFormat.bqs = A("borderId");
                currentFormat.n = A("xfId");
                if (A("quotePrefix").Equals("1"))
                {
                    currentFormat.d = true;
                }
                if (A("pivotButton").Equals("1"))
                {
                    currentFormat.v = true;
                }
                if (A("applyNumberFormat").Equals("1"))
                {
                    currentFormat.bqt = true;
                }
                if (A("applyFont").Equals("1"))
                {
                    currentFormat.P = true;
                }
                if (A("applyFill").Equals("1"))
                {
                    currentFormat.U = true;
                }
                if (A("applyBorder").Equals("1"))
                {
                    currentFormat.m = true;
                }
                if (A("applyAlignment").Equals("1"))
                {
                    currentFormat.bqu = true;
                }
                if (A("applyProtection").Equals("1"))
                {
                    currentFormat.q = true;
                }
                // Entries under cellStyleXfs go into cellStyleFormats. Entries under cellXfs go
                // into cellFormats, which XX reads by index.
                if (section == SectionCellStyleXfs)
                {
                    cellStyleFormats.Add(currentFormat);
                }
                else
                {
                    cellFormats.U(currentFormat);
                }
                currentFormat = null;
            }
            else if (localName.Equals("alignment") && inCellFormats)
            {
                if (A("wrapText").Equals("1"))
                {
                    currentFormat.x = true;
                }
                if (A("justifyLastLine").Equals("1"))
                {
                    currentFormat.J = true;
                }
                if (A("shrinkToFit").Equals("1"))
                {
                    currentFormat.I = true;
                }
                // A missing textRotation gives "", and ApplyAlignment turns that into 0.
                currentFormat.l = A("textRotation");
                currentFormat.V = A("horizontal");
                currentFormat.u = A("vertical");
                currentFormat.M = A("indent");
                currentFormat.B = A("relativeIndent");
                currentFormat.W = A("readingOrder");
            }
            else if (localName.Equals("protection") && inCellFormats)
            {
                currentFormat.O = base.M();
            }
            else if (localName.Equals("extLst") && inCellFormats)
            {
                currentFormat.f = base.M();
            }
            else if (localName.Equals("cellStyles"))
            {
                // Only the first cellStyleXfs entry is used. Its numFmtId, fontId, fillId and
                // borderId are resolved through the tables just as XX does.
                if (cellStyleFormats.V() > 0)
                {
                    QxH firstFormat = (QxH)cellStyleFormats.U(0);
                    QYz style = new QYz();
                    style.tt(numberFormats.r(firstFormat.r));
                    ApplyFont(style, firstFormat.e);
                    ApplyFill(style, firstFormat.p);
                    ApplyBorder(style, firstFormat.bqs);
                    ApplyAlignment(style, firstFormat);
                    // The built style is kept as defaultStyle only when the te test against
                    // QYz.bmq fails. Otherwise defaultStyle stays as it was, and J falls back to
                    // QYz.bmq.
                    if (!style.te(QYz.bmq))
                    {
                        defaultStyle = style;
                    }
                }
                // The whole cellStyles text is kept so that p can write it back in place of its
                // built-in Normal entry.
                cellStylesXml = base.M();
            }
            else if (localName.Equals("colors") && section == SectionNone)
            {
                colorsXml = base.M();
            }
            else if (localName.Equals("dxfs") && section == SectionNone)
            {
                dxfsXml = base.M();
            }
            else if (localName.Equals("tableStyles") && section == SectionNone)
            {
                tableStylesXml = base.M();
            }
            else if (localName.Equals("extLst") && section == SectionNone)
            {
                extensionsXml = base.M();
            }
        }

        /// <summary>
        /// Packs the five color attributes of the current element into one ColorFormat string. An
        /// element with none of them gives text equal to NoColor.
        /// </summary>
        private string ReadColor()
        {
            return Qaf.V(ColorFormat, A("auto"), A("indexed"), A("rgb"), A("tint"), A("theme"));
        }

        /// <summary>
        /// Copies a stored font onto the style. The font id string is converted with iiW.l and used
        /// to pick the font from fonts.
        /// </summary>
        private void ApplyFont(QYz style, string fontId)
        {
            Qxc font = (Qxc)fonts.G(iiW.l(fontId));
            style.b(font.R);
            // The one-element array receives the parsed size. The style's size is set only when
            // Qaf.n returns true, so an unparsable sz leaves the size untouched.
            double[] size = new double[1];
            if (Qaf.n(font.M, size))
            {
                style.H(size[0]);
            }
            // Bold and italic are combined into one value, and strike and vertAlign into another,
            // before they are set on the style.
            style.r(Qaf.J(font.t, font.H));
            style.Y(Qaf.A(font.I, font.q));
            style.W(font.l);
            style.tu(Qaf.H(font.G));
        }

        /// <summary>
        /// Copies the colors of the chosen fill onto the style. The pattern is copied only when it
        /// is non-empty.
        /// </summary>
        private void ApplyFill(QYz style, string fillId)
        {
            QxV fill = (QxV)fills.b(iiW.l(fillId));
            style.l(fill.G);
            style.C(fill.K);
            if (!fill.V.Equals(""))
            {
                style.O(fill.V);
            }
        }

        /// <summary>
        /// Copies each side's style (through Qaf.C) and color onto the style, for left, right, top
        /// and bottom in that order.
        /// </summary>
        private void ApplyBorder(QYz style, string borderId)
        {
            QxY border = (QxY)borders.e(iiW.l(borderId));
            style.tN(Qaf.C(border.T.K));
            style.z(border.T.e);
            style.td(Qaf.C(border.G.K));
            style.tg(border.G.e);
            style.tl(Qaf.C(border.i.K));
            style.tk(border.i.e);
            style.Q(Qaf.C(border.v.K));
            style.e(border.v.e);
        }

        /// <summary>
        /// Copies wrap, rotation and horizontal and vertical alignment. An empty rotation becomes 0
        /// instead of being passed to iiW.l.
        /// </summary>
        private static void ApplyAlignment(QYz style, QxH format)
        {
            style.tP(format.x);
            style.ti(format.l.Equals("") ? 0 : iiW.l(format.l));
            style.k(Qaf.W(format.V));
            style.i(Qaf.T(format.u));
        }

        /// <summary>
        /// This is the reverse of ApplyBorder. Each side's style value goes through Qaf.l, and each
        /// color is copied as it is.
        /// </summary>
        private QxY CreateBorder(QYz style)
        {
            QxY border = new QxY();
            border.T.K = Qaf.l(style.bR());
            border.T.e = style.bc();
            border.G.K = Qaf.l(style.bi());
            border.G.e = style.bO();
            border.i.K = Qaf.l(style.bM());
            border.i.e = style.bg();
            border.v.K = Qaf.l(style.D());
            border.v.e = style.J();
            return border;
        }

        /// <summary>
        /// Builds a font entry from a style for XB and J. A code not listed in a switch leaves that
        /// field unset.
        /// </summary>
        private Qxc CreateFont(QYz style)
        {
            Qxc font = new Qxc();
            font.R = style.bv();
            font.M = string.Concat(style.bb());
            // Each code sets strike and vertAlign together. For example, 4 gives strike "1" with
            // superscript, and 2 gives strike "0" with superscript.
            switch (style.k())
            {
                case 0:
                    font.I = "0";
                    break;
                case 1:
                    font.I = "1";
                    break;
                case 5:
                    font.I = "1";
                    font.q = "subscript";
                    break;
                case 4:
                    font.I = "1";
                    font.q = "superscript";
                    break;
                case 2:
                    font.I = "0";
                    font.q = "superscript";
                    break;
                case 3:
                    font.I = "0";
                    font.q = "subscript";
                    break;
            }
            // Codes 1 and 2 turn on bold and italic alone, and 3 turns on both.
            switch (style.by())
            {
                case 0:
                    font.t = "0";
                    font.H = "0";
                    break;
                case 1:
                    font.t = "1";
                    font.H = "0";
                    break;
                case 2:
                    font.t = "0";
                    font.H = "1";
                    break;
                case 3:
                    font.t = "1";
                    font.H = "1";
                    break;
            }
            // Codes 0 to 4 map to the SpreadsheetML underline names, and 0 writes "none"
            // explicitly.
            switch (style.bJ())
            {
                case 0:
                    font.G = "none";
                    break;
                case 1:
                    font.G = "single";
                    break;
                case 2:
                    font.G = "double";
                    break;
                case 3:
                    font.G = "singleAccounting";
                    break;
                case 4:
                    font.G = "doubleAccounting";
                    break;
            }
            font.l = style.be();
            return font;
        }

        /// <summary>
        /// Builds a fill entry from a style, copying both colors and the pattern.
        /// </summary>
        private QxV CreateFill(QYz style)
        {
            QxV fill = new QxV();
            fill.K = style.ba();
            fill.G = style.Q();
            fill.V = style.bt();
            // A pattern of "none" with any color set becomes "solid". For example, fg
            // "auto=;indexed=;rgb=FF0000FF;tint=;theme=" with pattern "none" gives solid. When
            // both colors equal NoColor, "none" is kept.
            if (fill.V.Equals("none") && !(fill.G.Equals(NoColor) && fill.K.Equals(NoColor)))
            {
                fill.V = "solid";
            }
            return fill;
        }

        /// <summary>
        /// Resets the tables, the cellStyleXfs list, the kept cellStyles, dxfs, tableStyles and
        /// extLst text, both caches and bqr, so a new stylesheet can be loaded or built.
        /// </summary>
        public void C()
        {
            fonts.b();
            fills.x();
            borders.U();
            cellFormats.W();
            numberFormats.e();
            cellStyleFormats.Clear();
            cellStylesXml = null;
            dxfsXml = null;
            tableStylesXml = null;
            extensionsXml = null;
            cachedStyleIndex = -1;
            cachedStyle = null;
            lastFormatIndex = -1;
            lastFormatStyle = null;
            bqr = 200;
        }

        /// <summary>
        /// Returns defaultStyle, which is null unless cellStyles has been handled with a usable
        /// first cellStyleXfs entry.
        /// </summary>
        public QYz M()
        {
            return defaultStyle;
        }

        /// <summary>
        /// Seeds one border, fill, font, number format and cell format from defaultStyle, or from
        /// QYz.bmq when there is none. The indexes returned become the ids of that single cell
        /// format.
        /// </summary>
        public void J()
        {
            QYz style = defaultStyle == null ? QYz.bmq : defaultStyle;
            QxY border = CreateBorder(style);
            QxV fill = CreateFill(style);
            Qxc font = CreateFont(style);
            QxP numberFormat = new QxP("", style.bF());
            // The indexes that T, O and V return are the ids written into the new xf, so the xf
            // refers to exactly the entries added here.
            int borderIndex = borders.T(border);
            int fontIndex = fonts.O(font);
            int fillIndex = fills.V(fill);
            QxH format = new QxH();
            format.bqs = string.Concat(borderIndex);
            format.p = string.Concat(fillIndex);
            format.e = string.Concat(fontIndex);
            format.r = numberFormats.C(numberFormat);
            cellFormats.J(format);
            // The gray125 fill is added after the seeded fill, so the seeded fill gets the earlier
            // index.
            QxV grayFill = new QxV();
            grayFill.V = "gray125";
            grayFill.K = NoColor;
            grayFill.G = NoColor;
            grayFill.M = "";
            fills.V(grayFill);
        }

        /// <summary>
        /// Writes the stylesheet in a fixed order: numFmts, fonts, fills, borders, cellStyleXfs,
        /// cellXfs, cellStyles, dxfs, tableStyles, colors and extLst. Each count attribute comes
        /// from its table.
        /// </summary>
        public string p()
        {
            ier writer = new ier();
            writer.Lu("<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
            writer.Lu(Qaf.Q("<numFmts count=\"{0}\">", numberFormats.J()));
            writer.Lu(numberFormats.x());
            writer.Lu("");
            writer.Lu(Qaf.Q("<fonts count=\"{0}\">", fonts.p()));
            writer.Lu(fonts.C());
            writer.Lu("</fonts>");
            writer.Lu(Qaf.Q("<fills count=\"{0}\">", fills.b()));
            writer.Lu(fills.W());
            writer.Lu("</fills>");
            writer.Lu(Qaf.Q("<borders count=\"{0}\">", borders.W()));
            writer.Lu(borders.J());
            writer.Lu("</borders>");
            // With no cellStyleXfs read, a single entry pointing at id 0 of each table is written
            // instead.
            if (cellStyleFormats.V() == 0)
            {
                writer.Lu("  <cellStyleXfs count=\"1\"> <xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" /></cellStyleXfs>");
            }
            else
            {
                writer.Lu(Qaf.Q("<cellStyleXfs count=\"{0}\">", cellStyleFormats.V()));
                for (int index = 0; index < cellStyleFormats.V(); index++)
                {
                    QxH format = (QxH)cellStyleFormats.U(index);
                    format.H(writer);
                }
                writer.Lu("</cellStyleXfs>");
            }
            writer.Lu(Qaf.Q("<cellXfs count=\"{0}\">", cellFormats.C()));
            writer.Lu(cellFormats.r());
            writer.Lu("</cellXfs>");
            // Without kept cellStyles text, a single Normal style pointing at xfId 0 is written.
            if (cellStylesXml == null)
            {
                writer.Lu(" <cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\" /></cellStyles>");
            }
            else
            {
                writer.Lu(cellStylesXml);
            }
            // Without kept dxfs text, an empty dxfs element and a default tableStyles element are
            // written together.
            if (dxfsXml == null)
            {
                writer.Lu("<dxfs count=\"0\" /><tableStyles count=\"0\" defaultTableStyle=\"TableStyleMedium9\" defaultPivotStyle=\"PivotStyleLight16\" />");
            }
            else
            {
                writer.Lu(dxfsXml);
            }
            if (tableStylesXml != null)
            {
                writer.Lu(tableStylesXml);
            }
            if (colorsXml != null)
            {
                writer.Lu(colorsXml);
            }
            if (extensionsXml != null)
            {
                writer.Lu(extensionsXml);
            }
            writer.Lu("</styleSheet>");
            return writer.O();
        }

        /// <summary>
        /// Resolves a cell format index into a QYz style and returns the result of bs() on it,
        /// never the cached object itself.
        /// </summary>
        public QYz XX(int index)
        {
            // A repeat of the last index reuses cachedStyle and skips rebuilding it.
            if (index == cachedStyleIndex)
            {
                return cachedStyle.bs();
            }
            // With no cell formats loaded, J seeds one entry first, so a request for index 0 still
            // has a format to resolve.
            if (cellFormats.C() == 0)
            {
                J();
            }
            QxH format = (QxH)cellFormats.O(index);
            QYz style = new QYz();
            // A null number format becomes "" before it is passed to tt.
            style.tt(numberFormats.r(format.r) ?? "");
            // Id "0" of a font, fill or border is skipped, so the style keeps its own defaults for
            // that part.
            if (!format.e.Equals("0"))
            {
                ApplyFont(style, format.e);
            }
            if (!format.p.Equals("0"))
            {
                ApplyFill(style, format.p);
            }
            if (!format.bqs.Equals("0"))
            {
                ApplyBorder(style, format.bqs);
            }
            ApplyAlignment(style, format);
            // The cache stores the style built here, and both the hit path and this path return
            // bs() of it.
            cachedStyleIndex = index;
            cachedStyle = style;
            return style.bs();
        }

        /// <summary>
        /// Converts a style into a cell format index. Only the parts flagged by style.O() are
        /// registered, and the rest keep the QxH defaults.
        /// </summary>
        public int XB(QYz style)
        {
            // When the style passes the te test against the last converted style, the earlier
            // index is returned and no format is added.
            if (style.te(lastFormatStyle))
            {
                return lastFormatIndex;
            }
            // Each mask is tested against the flags from style.O(). A part is built only when at
            // least one of its mask bits is set.
            int changes = style.O();
            bool hasFont = (12408 & changes) > 0;
            bool hasFill = (16768 & changes) > 0;
            bool hasBorder = (512 & changes) > 0;
            bool hasNumberFormat = (4 & changes) > 0;
            bool hasAlignment = (3075 & changes) > 0;
            QxH format = new QxH();
            // Registering a font returns its index. The apply flag is set only when the index is
            // non-zero, so index 0 never asks to be applied.
            if (hasFont)
            {
                int fontIndex = fonts.O(CreateFont(style));
                format.e = string.Concat(fontIndex);
                format.P = fontIndex != 0;
            }
            if (hasFill)
            {
                int fillIndex = fills.V(CreateFill(style));
                format.p = string.Concat(fillIndex);
                format.U = fillIndex != 0;
            }
            if (hasBorder)
            {
                int borderIndex = borders.T(CreateBorder(style));
                format.bqs = string.Concat(borderIndex);
                format.m = borderIndex != 0;
            }
            // The number format is registered with an empty id, and numberFormats.C returns the id
            // to use. Id "0" leaves bqt off.
            if (hasNumberFormat)
            {
                format.r = numberFormats.C(new QxP("", style.bF()));
                format.bqt = !format.r.Equals("0");
            }
            // These are the alignment fields of the xf, in the same shape that the alignment
            // element fills when read.
            if (hasAlignment)
            {
                // Rotation is written only when it is positive. Otherwise l keeps its QxH default.
                if (style.bN() > 0)
                {
                    format.l = string.Concat(style.bN());
                }
                format.x = style.bQ();
                format.V = Qaf.S(style.M());
                format.u = Qaf.A(style.i());
                // Alignment is marked as applied when wrap is on or any of rotation, vertical or
                // horizontal is non-empty.
                format.bqu = format.x || !format.l.Equals("") || !format.u.Equals("") || !format.V.Equals("");
            }
            // The result of bs() on the style is stored for the shortcut test at the start of this
            // method, and the index comes from cellFormats.J.
            lastFormatStyle = style.bs();
            lastFormatIndex = cellFormats.J(format);
            return lastFormatIndex;
        }
    }
}
