/*
 * Holds two static lookup tables that the static constructor fills once: built-in number-format
 * ids to their format codes, and format-code strings to category names. GetFormatCode reads the
 * first table. GetCategoryId maps a built-in id to a numeric category with its own switch and does
 * not consult either table.
 */
namespace SharePointConnector {
    internal sealed class NumberFormatTables {
        /*字段*/public static ValueMap<string, string> FormatsById;
        /*字段*/public static ValueMap<string, string> CategoriesByCode;

        /*构造函数*/static NumberFormatTables() {
            // Both maps are created before the loaders run, because each loader reads its map back
            // from the static field.
            FormatsById = new ValueMap<string, string>();
            CategoriesByCode = new ValueMap<string, string>();
            LoadFormats();
            LoadCategories();
        }
        
        
        /*方法*/static void LoadFormats() {
            ValueMap<string, string> map = NumberFormatTables.FormatsById;
            map.Clear();
            // Id "0" maps to an empty code, and the category table maps both "" and "0" to
            // General.
            map.MI("0", "");
            map.MI("1", "0");
            map.MI("2", "0.00");
            map.MI("3", "#,##0");
            map.MI("4", "#,##0.00");
            map.MI("9", "0%");
            map.MI("10", "0.00%");
            map.MI("11", "0.00E+00");
            map.MI("12", "# ?/?");
            map.MI("13", "# ??/??");
            map.MI("14", "m/d/yyyy");
            map.MI("15", "d-mmm-yy");
            map.MI("16", "d-mmm");
            map.MI("17", "mmm-yy");
            map.MI("18", "h:mm AM/PM");
            map.MI("19", "h:mm:ss AM/PM");
            map.MI("20", "h:mm");
            map.MI("21", "h:mm:ss");
            map.MI("22", "m/d/yyyy h:mm");
            map.MI("31", "yyyy/m/d");
            map.MI("37", "#,##0_);(#,##0)");
            map.MI("38", "#,##0_);[Red](#,##0)");
            map.MI("39", "#,##0.00_);(#,##0.00)");
            map.MI("40", "#,##0.00_);[Red](#,##0.00)");
            map.MI("45", "mm:ss");
            map.MI("46", "[h]:mm:ss");
            map.MI("47", "mm:ss.0");
            map.MI("48", "##0.0E+0");
            map.MI("49", "@");
        }
        
        /*方法*/static void LoadCategories() {
            ValueMap<string, string> map = NumberFormatTables.CategoriesByCode;
            // Keys are the format codes as stored, backslash escapes included.
            map.Clear();
            // Keys are format codes as they appear in the XML, so quotes stay entity-escaped as
            // &quot; and a lookup must use the raw attribute text.
            map.MI("", "General");
            map.MI("0", "General");
            map.MI("0.00%", "Percentage");
            map.MI("0.00E+00", "Scientific");
            map.MI("# ?/?", "Fraction");
            map.MI("# ??/??", "Fraction");
            map.MI("m/d/yyyy", "Date&Time");
            map.MI("d-mmm-yy", "Date&Time");
            map.MI("d-mmm", "Date&Time");
            map.MI("yyyy/m/d", "Date&Time");
            map.MI("0.00;[Red]0.00", "Number");
            // In C# source "\\(" is one backslash and a parenthesis, so this key is
            // 0.00_);\(0.00\) exactly as it appears in a format code.
            map.MI("0.00_);\\(0.00\\)", "Number");
            map.MI("0.00_);[Red]\\(0.00\\)", "Number");
            map.MI("#,##0.00;[Red]#,##0.00", "Number");
            map.MI("&quot;$&quot;#,##0.00", "Currency");
            map.MI("&quot;$&quot;#,##0.00;[Red]&quot;$&quot;#,##0.00", "Currency");
            map.MI("mmm-yy", "Date&Time");
            map.MI("[$-F800]dddd\\,\\ mmmm\\ dd\\,\\ yyyy", "Date&Time");
            map.MI("m/d;@", "Date&Time");
            map.MI("m/d/yy;@", "Date&Time");
            map.MI("mm/dd/yy;@", "Date&Time");
            map.MI("[$-409]d\\-mmm;@", "Date&Time");
            map.MI("[$-409]d\\-mmm\\-yy;@", "Date&Time");
            map.MI("[$-409]mmm\\-yy;@", "Date&Time");
            map.MI("[$-409]mmmm\\-yy;@", "Date&Time");
            map.MI("[$-409]mmmm\\ d\\,\\ yyyy;@", "Date&Time");
            map.MI("[$-409]m/d/yy\\ h:mm\\ AM/PM;@", "Date&Time");
            map.MI("h:mm AM/PM", "Date&Time");
            map.MI("h:mm:ss AM/PM", "Date&Time");
            map.MI("h:mm", "Date&Time");
            map.MI("m/d/yy\\ h:mm;@", "Date&Time");
            map.MI("[$-409]mmmmm;@", "Date&Time");
            map.MI("[$-409]mmmmm\\-yy;@", "Date&Time");
            map.MI("[$-409]d\\-mmm\\-yy;@", "Date&Time");
            map.MI("m/d/yyyy;@", "Date&Time");
            map.MI("yyyy/m/d;@", "Date&Time");
            map.MI("[$-409]d\\-mmm\\-yyyy;@", "Date&Time");
            map.MI("[$-F400]h:mm:ss\\ AM/PM", "Date&Time");
            map.MI("h:mm;@", "Date&Time");
            map.MI("[$-409]h:mm\\ AM/PM;@", "Date&Time");
            map.MI("h:mm:ss;@", "Date&Time");
            map.MI("[$-409]h:mm:ss\\ AM/PM;@", "Date&Time");
            map.MI("mm:ss.0;@", "Date&Time");
            map.MI("[h]:mm:ss;@", "Date&Time");
            map.MI("[$-40C]d\\-mmm;@", "Date&Time");
            // Fraction codes with fixed or limited denominators are each listed as a separate
            // exact key, so a code that differs by even one character gets no category.
            map.MI("#\\ ???/???", "Fraction");
            map.MI("#\\ ?/2", "Fraction");
            map.MI("#\\ ?/4", "Fraction");
            map.MI("#\\ ?/8", "Fraction");
            map.MI("#\\ ??/16", "Fraction");
            map.MI("#\\ ?/10", "Fraction");
            map.MI("#\\ ??/100", "Fraction");
            map.MI("00000", "Special");
            map.MI("0.00", "Number");
            map.MI("00000\\-0000", "Special");
            // The &lt; is kept escaped for the same reason, so the key only matches text that has
            // not been unescaped.
            map.MI("[&lt;=9999999]###\\-####;\\(###\\)\\ ###\\-####", "Special");
            map.MI("000\\-00\\-0000", "Special");
            map.MI("h:mm:ss", "Date&Time");
            map.MI("m/d/yyyy h:mm", "Date&Time");
            map.MI("#,##0", "Number");
            map.MI("#,##0_);(#,##0)", "Number");
            map.MI("#,##0_);[Red](#,##0)", "Number");
            map.MI("#,##0.00_);(#,##0.00)", "Number");
            map.MI("#,##0.00", "Number");
            map.MI("#,##0.00_);[Red](#,##0.00)", "Number");
            // These four-section codes are split by semicolons into positive, negative, zero and
            // text sections, as in the spreadsheet format-code syntax. The key must match all four
            // sections.
            map.MI("_(* #,##0_);_(* \\(#,##0\\);_(* &quot;-&quot;_);_(@_)", "Number");
            map.MI("_(&quot;$&quot;* #,##0_);_(&quot;$&quot;* \\(#,##0\\);_(&quot;$&quot;* &quot;-&quot;_);_(@_)", "Currency");
            map.MI("_(* #,##0.00_);_(* \\(#,##0.00\\);_(* &quot;-&quot;??_);_(@_)", "Number");
            map.MI("_(&quot;$&quot;* #,##0.00_);_(&quot;$&quot;* \\(#,##0.00\\);_(&quot;$&quot;* &quot;-&quot;??_);_(@_)", "Currency");
            map.MI("mm:ss", "Date&Time");
            map.MI("[h]:mm:ss", "Date&Time");
            map.MI("mm:ss.0", "Date&Time");
            map.MI("##0.0E+0", "Scientific");
            map.MI("@", "Text");
            map.MI("&quot;$&quot;#,##0_);\\(&quot;$&quot;#,##0\\)", "Currency");
            map.MI("&quot;$&quot;#,##0_);[Red]\\(&quot;$&quot;#,##0\\)", "Currency");
            map.MI("&quot;$&quot;#,##0.00_);\\(&quot;$&quot;#,##0.00\\)", "Currency");
            map.MI("&quot;$&quot;#,##0.00_);[Red]\\(&quot;$&quot;#,##0.00\\)", "Currency");
            map.MI("&quot;¥&quot;#,##0.00", "Currency");
            map.MI("0%", "Percentage");
            map.MI("[$-409]dd\\-mmm\\-yy;@", "Date&Time");
            map.MI("0.0000", "Number");
            map.MI("0.0", "Number");
            map.MI("0.000", "Number");
            map.MI("0.00000", "Number");
            map.MI("0.000000", "Number");
            map.MI("0.0000000", "Number");
            map.MI("0.00000000", "Number");
            map.MI("&quot;$&quot;#,##0.00;\\-&quot;$&quot;#,##0.00", "Currency");
            // These currency keys write the dollar sign with a backslash escape, not the quoted
            // &quot; form above, so both spellings have their own entries.
            map.MI("\\$#,##0_);\\(\\$#,##0\\)", "Currency");
            map.MI("\\$#,##0_);[Red]\\(\\$#,##0\\)", "Currency");
            map.MI("\\$#,##0.00_);[Red]\\(\\$#,##0.00\\)", "Currency");
            map.MI("#,##0_-\\ &quot;\\&quot;;#,##0\\-\\ &quot;\\&quot;", "Currency");
            map.MI("#,##0_-\\ &quot;\\&quot;;[Red]#,##0\\-\\ &quot;\\&quot;", "Currency");
            map.MI("#,##0.00_-\\ &quot;\\&quot;;#,##0.00\\-\\ &quot;\\&quot;", "Currency");
            map.MI("#,##0.00_-\\ &quot;\\&quot;;[Red]#,##0.00\\-\\ &quot;\\&quot;", "Currency");
            map.MI("###.#", "Number");
        }
        
        /*方法*/public static string GetFormatCode(string /*参数*/ formatId) {
            string u;
            // Ids absent from the table give null; for example, "5" and "23" are not listed.
            if (FormatsById.ContainsKey(formatId)) u = FormatsById.D(formatId);
            else u = null;
            return u;
        }
        
        /*方法*/public static int GetCategoryId(string /*参数*/ formatId) {
            // The id must be numeric text; int.Parse throws on anything else, including null or
            // "".
            switch (int.Parse(formatId)) {
            case 0:
                // Id 0 returns the same -99 as an unlisted id.
                return -99;
            case 49:
                // The category numbers are the ones SetCell in SheetReader3 switches on: 5 builds
                // a date, 6 a date-time, 8 a double, 11 an int, 16 keeps the text, and 17 builds a
                // time span.
                return 16;
            case 1:
            case 3:
            case 37:
            case 38:
                return 11;
            case 2:
            case 4:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 39:
            case 40:
            case 48:
                return 8;
            case 14:
            case 15:
            case 16:
            case 17:
            case 31:
                return 5;
            case 18:
            case 19:
            case 20:
            case 21:
            case 45:
            case 46:
            case 47:
                return 17;
            case 22:
                return 6;
            default:
                // Any id not listed above, for example 5 or 23, returns -99.
                return -99;
            }
        }
    }
}
