/*
 * Supplies the core of a spreadsheet reader: numeric helpers, criteria matchers that test a cell
 * value against an operator and a target, streaming handlers for the workbook, relationship,
 * style, shared-string and sheet parts of an xlsx package, and value types for settings and cell
 * ranges. QYk.A turns a criterion into one of four matchers (QYa, QYY, QYx, QYH). Each matcher
 * holds a QYV operator and tests values through hL. The QYo handlers share one Qaz parser, which
 * reports element starts to y and element ends to L, and QYo gathers text into g while N is set.
 * QYL's constructor resolves the sheet path through QYr (name to id) and QYW (id to path), so
 * those two must already have read their parts. QYL then finishes cell types and texts with QYn
 * styles and QYB shared strings.
 */
namespace rxo150M
{
    using System;
    
    
    /// <summary>
    /// Static numeric helpers. They cover tolerant comparison and rounding, powers of ten, the
    /// greatest common divisor, and variance and standard deviation built on one sum-of-squares
    /// pass in k.
    /// </summary>
    internal sealed class QYc
    {
        
        /// <summary>
        /// Returns true on exact equality. Otherwise it returns true when the gap is below |first|
        /// divided by about 2.8e14, a tolerance relative to the first argument only. When first is
        /// 0 and second is not, the bound is 0 and the result is false. NaN inputs also give false.
        /// </summary>
        public static bool Y(double first, double second)
        {
            if ((first == second))
            {
                return true;
            }
            return (Math.Abs((first - second)) < (Math.Abs(first) 
                        / 2.81474976710656E+14));
        }
        
        /// <summary>
        /// Ceiling that forgives rounding noise. For 3.0000000000000004 the ceiling is 4, but the
        /// value is within tolerance of 3, so 3 is returned. For 3.5 the result stays 4.
        /// </summary>
        public static double G(double value)
        {
            double ceiling = Math.Ceiling(value);
            if ((QYc.Y(value, (ceiling - 1D)) != false))
            {
                return (ceiling - 1D);
            }
            return ceiling;
        }
        
        /// <summary>
        /// Floor with the same forgiveness upward. 2.9999999999999996 floors to 2 but counts as
        /// equal to 3, so 3 is returned. 2.5 still gives 2.
        /// </summary>
        public static double M(double value)
        {
            double floor = Math.Floor(value);
            if ((QYc.Y(value, (floor + 1D)) != false))
            {
                return (floor + 1D);
            }
            return floor;
        }
        /// <summary>
        /// Powers of ten from 10^0 to 10^15, sixteen entries, indexed by exponent so V can skip
        /// Math.Pow for these exponents.
        /// </summary>
        public static double[] v = new double[] {
                1D,
                10D,
                100D,
                1000D,
                10000D,
                100000D,
                1000000D,
                10000000D,
                100000000D,
                1000000000D,
                10000000000D,
                100000000000D,
                1000000000000D,
                10000000000000D,
                100000000000000D,
                1E+15};
        
        /// <summary>
        /// Exponents 0 through 15 are read from the table. Negative or larger exponents fall back
        /// to Math.Pow. So V(2) is 100 from the table and V(-1) is 0.1 from Math.Pow.
        /// </summary>
        public static double V(int exponent)
        {
            if ((exponent < 0) || (exponent >= QYc.v.Length))
            {
                return Math.Pow(10D, exponent);
            }
            return QYc.v[exponent];
        }
        
        /// <summary>
        /// Euclid's greatest common divisor. H(0, n) returns n directly, and H(n, 0) skips the loop
        /// and returns n. Trace H(12, 18): the pairs go (18, 12), (12, 6), (6, 0), giving 6. C#
        /// remainder keeps the dividend's sign, so H(4, -6) ends at -2.
        /// </summary>
        public static int H(int first, int second)
        {
            if ((first == 0))
            {
                return second;
            }
            while ((second != 0))
            {
                int previous = second;
                second = (first % second);
                first = previous;
            }
            return first;
        }
        
        /// <summary>
        /// Computes (e^x − e^−x)/(e^x + e^−x), the hyperbolic tangent, from powers of the constant
        /// e. For very large |x| one power becomes infinity and the quotient is NaN instead of ±1.
        /// </summary>
        public static double p(double value)
        {
            double positive = Math.Pow(2.718281828459045D, value);
            double negative = Math.Pow(2.718281828459045D, -value);
            return ((positive - negative)
                        / (positive + negative));
        }
        
        /// <summary>
        /// Sample standard deviation, sqrt(k / (n(n−1))). It needs two or more values, else NaN.
        /// Math.Max turns a slightly negative k from rounding into 0 before the root. For {1, 2,
        /// 3}, k is 6 and n(n−1) is 6, so the result is 1.
        /// </summary>
        public static double l(double[] values)
        {
            double result = double.NaN;
            if (((values != null) 
                        && (values.Length > 1)))
            {
                int count = values.Length;
                result = Math.Sqrt(Math.Max(0D, (QYc.k(values) 
                                / (count * (count - 1)))));
            }
            return result;
        }
        
        /// <summary>
        /// Population standard deviation, sqrt(k / n²). For {1, 2, 3} that is sqrt(6/9), about
        /// 0.816. A single value still gives NaN here, unlike T, which accepts one value.
        /// </summary>
        public static double Q(double[] values)
        {
            double result = double.NaN;
            if (((values != null) 
                        && (values.Length > 1)))
            {
                int count = values.Length;
                result = Math.Sqrt(Math.Max(0D, (QYc.k(values) 
                                / (count * count))));
            }
            return result;
        }
        
        /// <summary>
        /// Returns n·Σx² − (Σx)², which is n² times the population variance; the other statistics
        /// divide it by n² or n(n−1). Null or empty input yields NaN. Trace {1, 2, 3}: sum 6, sum
        /// of squares 14, so 3·14 − 36 = 6.
        /// </summary>
        public static double k(double[] values)
        {
            double result = double.NaN;
            if (((values != null) 
                        && (values.Length > 0)))
            {
                int count = values.Length;
                double sum = 0D;
                double sumOfSquares = 0D;
                int index = 0;
                for (
                ; (index < count); 
                index++)
                {
                    sum = (sum + values[index]);
                    sumOfSquares = (sumOfSquares + (values[index] * values[index]));
                }
                result = ((count * sumOfSquares) 
                            - (sum * sum));
            }
            double total = result;
            return total;
        }
        
        /// <summary>
        /// Sample variance k / (n(n−1)), clamped at 0. Null input or fewer than two values give
        /// NaN. {1, 2, 3} gives 6/6 = 1.
        /// </summary>
        public static double e(double[] values)
        {
            double result = double.NaN;
            if (((values != null) 
                        && (values.Length > 1)))
            {
                int count = values.Length;
                result = Math.Max(0D, (QYc.k(values) 
                                / (count * (count - 1))));
            }
            return result;
        }
        
        /// <summary>
        /// Population variance k / n², clamped at 0. A single value x gives x² − x² = 0, and null
        /// or empty gives NaN. {1, 2, 3} gives 6/9.
        /// </summary>
        public static double T(double[] values)
        {
            double result = double.NaN;
            if (((values != null) 
                        && (values.Length > 0)))
            {
                int count = values.Length;
                result = Math.Max(0D, (QYc.k(values) 
                                / (count * count)));
            }
            return result;
        }
    }
    internal sealed class QYk
    {
        
        /// <summary>
        /// Typed bool, double and QYQ values become matchers with the no-operator QYV.w. Any other
        /// value is turned into text, and QYV.W detects a leading operator. When one is found, the
        /// text is replaced by QSU.T(text, symbol length). The text is tried as a bool, then as a
        /// number, then as a QYQ error through QYQ.A. Only if all three fail does it become an
        /// ignore-case, anchored QYH pattern, so text read as a boolean never becomes a number or
        /// pattern.
        /// </summary>
        public static QYG A(object value, bool parseOption)
        {
            if ((value is bool))
            {
                return new QYa(QYV.w, ((bool)(value)));
            }
            if ((value is double))
            {
                return new QYY(QYV.w, ((double)(value)), parseOption);
            }
            if ((value is QYQ))
            {
                return new QYx(QYV.w, ((QYQ)(value)));
            }
            string text = QYU.e(value);
            QYV comparison = QYV.W(text);
            if ((comparison != QYV.w))
            {
                text = QSU.T(text, comparison.O().Length);
            }
            bool[] flags = new bool[1];
            if ((QYU.L(text, flags, parseOption, false, false, false, true) != false))
            {
                return new QYa(comparison, flags[0]);
            }
            double[] numbers = new double[1];
            if ((QYU.L(text, numbers, parseOption, false, true, false, true, false) != false))
            {
                return new QYY(comparison, numbers[0], parseOption);
            }
            QYQ error = QYQ.A(text);
            if ((error != null))
            {
                return new QYx(comparison, error);
            }
            return new QYH(comparison, text, true, true);
        }
    }
    /// <summary>
    /// One comparison operator: a numeric id used by the matchers' switches, plus its symbol. The
    /// constructor is private, so the seven static instances are the only ones and are compared by
    /// reference. Ids: w 0 none, e 1 "=", F 2 "&lt;&gt;", t 3 "&lt;=", J 4 "&lt;", x 5 "&gt;", u 6
    /// "&gt;=".
    /// </summary>
    internal sealed class QYV
    {
        
        private int id;
        
        private string symbol;
        
        public static QYV w = new QYV(0, "");
        
        public static QYV e = new QYV(1, "=");
        
        public static QYV F = new QYV(2, "<>");
        
        public static QYV t = new QYV(3, "<=");
        
        public static QYV J = new QYV(4, "<");
        
        public static QYV x = new QYV(5, ">");
        
        public static QYV u = new QYV(6, ">=");
        
        private QYV(int id, string symbol)
        {
            this.id = id;
            this.symbol = symbol;
        }
        
        public int T()
        {
            int result = this.id;
            return result;
        }
        
        public string O()
        {
            string result = this.symbol;
            return result;
        }
        
        /// <summary>
        /// Applies the operator to a yes/no match, such as a regex result. No operator and "=" keep
        /// the match, "&lt;&gt;" inverts it, and every ordering operator gives false.
        /// </summary>
        public bool r(bool matched)
        {
            switch (this.id)
            {
                case 0:
                case 1:
                    return matched;
                case 2:
                    return !(matched);
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Applies the operator to the sign of value minus target. "&gt;=" with difference −0.5
        /// gives false, and "&lt;&gt;" with 0 gives false. Both w and "=" test for exactly 0, with
        /// no tolerance.
        /// </summary>
        public bool G(double difference)
        {
            switch (this.id)
            {
                case 0:
                case 1:
                    return (difference == 0D);
                case 2:
                    return !((difference == 0D));
                case 4:
                    return (difference < 0D);
                case 3:
                    return (difference <= 0D);
                case 5:
                    return (difference > 0D);
                case 6:
                    return (difference >= 0D);
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Reads the operator from the start of text, checking two-character forms first.
        /// "&lt;&gt;5" gives F, "&lt;=5" t, "&lt;5" J, "&gt;=5" u, "&gt;5" x and "=5" e. Anything
        /// else, including empty text, gives w. Only one or two characters are read, so "==5"
        /// yields e. Null text throws, since Length is read first.
        /// </summary>
        public static QYV W(string text)
        {
            int length = text.Length;
            if ((length == 0))
            {
                return QYV.w;
            }
            char current = text[0];
            switch (current)
            {
                case '=':
                    return QYV.e;
                case '>':
                    if (((length > 1) 
                                && (text[1] == '=')))
                    {
                        return QYV.u;
                    }
                    return QYV.x;
                case '<':
                    if ((length > 1))
                    {
                        current = text[1];
                        switch (current)
                        {
                            case '=':
                                return QYV.t;
                            case '>':
                                return QYV.F;
                        }
                    }
                    return QYV.J;
            }
            return QYV.w;
        }
    }
    /// <summary>
    /// Numeric criterion. It matches values that QYU.L reads as a number and compares value minus
    /// target through the operator.
    /// </summary>
    internal sealed class QYY : QYG
    {
        
        private QYV comparison;
        
        private bool parseOption;
        
        private double target;
        
        public QYY(QYV comparison, double target, bool parseOption)
        {
            this.comparison = comparison;
            this.target = target;
            this.parseOption = parseOption;
        }
        
        /// <summary>
        /// Strings are screened first. With no operator or "=", they go on to parsing. With
        /// "&lt;&gt;", any string matches at once, even one that reads as the target. With an
        /// ordering operator, no string matches. Values that do not parse give false. Example:
        /// target 5 with "&gt;" and value 7 gives difference 2, so true.
        /// </summary>
        public bool hL(object value)
        {
            double[] parsed = new double[1];
            if ((value is string))
            {
                switch (this.comparison.T())
                {
                    case 0:
                    case 1:
                        break;
                    case 2:
                        return true;
                    default:
                        return false;
                }
            }
            if ((QYU.L(value, parsed, this.parseOption, false, true, false, true, false) == false))
            {
                return false;
            }
            return this.comparison.G((parsed[0] - this.target));
        }
    }
    /// <summary>
    /// Boolean criterion that matches only bool values.
    /// </summary>
    internal sealed class QYa : QYG
    {
        
        private QYV comparison;
        
        private int target;
        
        public QYa(QYV comparison, bool target)
        {
            this.comparison = comparison;
            // The target is stored as 0 or 1 so QYV.G can compare by subtraction. With ">" and
            // target false, the value true gives 1 − 0 = 1, so true.
            this.target = (target ? 1 : 0);
        }
        
        public bool hL(object value)
        {
            if ((value is bool))
            {
                bool flag;
                int number;
                bool result;
                flag = ((bool)(value));
                number = (flag ? 1 : 0);
                result = this.comparison.G((number - this.target));
                return result;
            }
            return false;
        }
    }
    /// <summary>
    /// Error-value criterion. It keeps the target error's code from x() and matches only QYQ
    /// values.
    /// </summary>
    internal sealed class QYx : QYG
    {
        
        private QYV comparison;
        
        private int target;
        
        public QYx(QYV comparison, QYQ error)
        {
            this.comparison = comparison;
            this.target = error.x();
        }
        
        public bool hL(object value)
        {
            if ((value is QYQ))
            {
                // The g and q errors never match. If the target's code equals either one's code,
                // or the value is either instance by reference, the result is false even for "<>".
                // Other errors compare by code difference, so "=" needs the same code.
                if (!((this.target != QYQ.g.x()) 
                            && ((this.target != QYQ.q.x()) 
                            && ((value != (object)QYQ.q) 
                            && (value != (object)QYQ.g)))))
                {
                    return false;
                }
                int code;
                bool result;
                code = ((QYQ)(value)).x();
                result = this.comparison.G((code - this.target));
                return result;
            }
            return false;
        }
    }
    /// <summary>
    /// Text criterion. It compares strings with a pattern through a wildcard regex or through
    /// CompareTo, lowercasing both sides when ignoreCase is set.
    /// </summary>
    internal sealed class QYH : QYG
    {
        
        private QYV comparison;
        
        private string pattern;
        
        private System.Text.RegularExpressions.Regex regex;
        
        private bool anchored;
        
        private bool ignoreCase;
        
        public QYH(QYV comparison, string pattern, bool ignoreCase, bool anchored)
        {
            this.comparison = comparison;
            this.ignoreCase = ignoreCase;
            // The pattern is lowercased once here and hL lowercases each value, so ignoreCase
            // works by comparing lowercase forms made with the current culture.
            if (ignoreCase)
            {
                pattern = pattern.ToLower();
            }
            this.pattern = pattern;
            this.anchored = anchored;
            // Only no operator, "=" and "<>" can use wildcards. Ordering operators leave regex
            // null and always compare text with CompareTo.
            switch (comparison.T())
            {
                case 0:
                case 1:
                case 2:
                    this.regex = this.BuildRegex();
                    break;
            }
        }
        
        /// <summary>
        /// Translates the pattern into a regex. "?" becomes ".", "*" becomes ".*", "~*" and "~?"
        /// become an escaped literal, and regex metacharacters are escaped. It returns null when no
        /// wildcard was seen, which leaves hL on CompareTo. Example: "a?c*" becomes ^a.c.*\z.
        /// </summary>
        private System.Text.RegularExpressions.Regex BuildRegex()
        {
            ier builder = new ier();
            if (this.anchored)
            {
                // "^" and, below, "\z" pin the match to the whole value. "\z" rather than "$"
                // means a trailing newline in the value cannot satisfy the end.
                builder.Lu("^");
            }
            bool hasWildcard = false;
            for (
            int index = 0; (index < this.pattern.Length); 
            index++)
            {
                char current = this.pattern[index];
                switch (current)
                {
                    case '?':
                        hasWildcard = true;
                        builder.Lu('.');
                        break;
                    case '*':
                        hasWildcard = true;
                        builder.Lu(".*");
                        break;
                    // A tilde escapes a following "*" or "?". Both characters are consumed by
                    // index++ and continue, and hasWildcard is still set, so "5~*" builds the
                    // regex ^5\*\z although it holds only literals. A trailing tilde, or one
                    // before another character, is written as a plain "~".
                    case '~':
                        if (((index + 1) < this.pattern.Length))
                        {
                            current = this.pattern[(index + 1)];
                            switch (current)
                            {
                                case '*':
                                case '?':
                                    hasWildcard = true;
                                    builder.Lu("\\").Lu(current);
                                    index++;
                                    continue;
                            }
                        }
                        builder.Lu("~");
                        break;
                    // Characters with regex meaning, plus "/", get a backslash so they match
                    // literally. "a.b" yields ^a\.b\z.
                    case '$':
                    case '(':
                    case ')':
                    case '[':
                    case ']':
                    case '{':
                    case '}':
                    case '.':
                    case '+':
                    case '^':
                    case '|':
                    case '\\':
                    case '/':
                        builder.Lu("\\").Lu(current);
                        break;
                    default:
                        builder.Lu(current);
                        break;
                }
            }
            if (this.anchored)
            {
                builder.Lu("\\z");
            }
            // Both ends are anchored, so "ab*" matches "abc" and "abcd", but without a
            // wildcard a prefix such as "ab" against "abc" goes through CompareTo and does not
            // match.
            if ((hasWildcard != false))
            {
                // Singleline lets "." and ".*" match newlines too, so "a*" matches a value that
                // contains line breaks.
                System.Text.RegularExpressions.Regex result = new System.Text.RegularExpressions.Regex(builder.O(), System.Text.RegularExpressions.RegexOptions.Singleline);
                return result;
            }
            return null;
        }
        
        /// <summary>
        /// A null value matches only an empty pattern, and only under no operator or "=".
        /// Non-string values never match.
        /// </summary>
        public bool hL(object value)
        {
            string text;
            if ((value == null))
            {
                switch (this.comparison.T())
                {
                    case 0:
                    case 1:
                        return (this.pattern.Length == 0);
                    default:
                        return false;
                }
            }
            if ((value is string) == false)
            {
                return false;
            }
            text = ((string)(value));
            if ((this.ignoreCase != false))
            {
                text = text.ToLower();
            }
            // Empty value against empty pattern: no operator and "<>" give true, while "=" and the
            // ordering operators give false.
            if (((text.Length == 0) 
                        && (this.pattern.Length == 0)))
            {
                switch (this.comparison.T())
                {
                    case 0:
                        return true;
                    case 1:
                        return false;
                    case 2:
                        return true;
                    default:
                        return false;
                }
            }
            // With a regex, the match result goes through r so "<>" inverts it. Otherwise the
            // culture-sensitive CompareTo supplies the sign for G, so pattern "b" with ">" matches
            // "c" but not "a".
            if ((this.regex != null))
            {
                return this.comparison.r(this.regex.IsMatch(text));
            }
            return this.comparison.G(text.CompareTo(this.pattern));
        }
        
        /// <summary>
        /// Returns where the pattern first matches text at or after start, or −1. Text for which
        /// QYU.CC is true, or a start outside 0..Length−1, gives −1 at once. Without a regex it
        /// uses IndexOf; with one, it returns the index of the first regex match from start. Under
        /// ignoreCase the position refers to the lowercased text.
        /// </summary>
        public int T(string text, int start)
        {
            if (((QYU.CC(text) != false) 
                        || ((start < 0) 
                        || (start >= text.Length))))
            {
                return -1;
            }
            if ((this.ignoreCase != false))
            {
                text = text.ToLower();
            }
            if ((this.regex == null))
            {
                return text.IndexOf(this.pattern, start);
            }
            System.Text.RegularExpressions.MatchCollection matches = this.regex.Matches(text, start);
            if ((matches.Count <= 0))
            {
                return -1;
            }
            return matches[0].Index;
        }
    }
    /// <summary>
    /// Base class for the package-part handlers. Character data goes into g only while N is true.
    /// Subclasses set N on the elements whose text they need and read attributes through B.T inside
    /// their y override.
    /// </summary>
    internal abstract class QYo : QYP, QYJ
    {
        
        protected internal Qaz J;
        
        protected internal QSS B;
        
        protected internal ier g;
        
        protected internal object V;
        
        protected internal bool N;
        
        /// <summary>
        /// The handler registers with the parser through J.A, then wraps the source in a QSS reader
        /// B and sets its string options and three false switches. N starts false, so no text is
        /// kept until a subclass turns capture on.
        /// </summary>
        protected internal QYo(Qaz parser, object source)
        {
            this.J = parser;
            this.J.A(this);
            this.V = source;
            this.B = new QSS(this, source);
            this.B.l("CacheContent=false");
            this.B.l("CheckPendingException=false");
            this.B.W(false);
            this.B.C(false);
            this.B.l(false);
            this.g = new ier();
            this.N = false;
        }
        
        /// <summary>
        /// Advances the shared parser one step through hK. The sheet reader uses hK's result to
        /// tell when its part has no more events.
        /// </summary>
        public virtual void f()
        {
            this.J.hK();
        }
        
        /// <summary>
        /// Pushes the characters of text into B one at a time.
        /// </summary>
        public void hs(string text)
        {
            int length = text.Length;
            for (
            int index = 0; (index < length); 
            index++)
            {
                this.B.Uo(text[index]);
            }
        }
        
        /// <summary>
        /// Bytes are decoded through QSU.rr and appended to g only while N is set; otherwise they
        /// are dropped. ho applies the same rule to text.
        /// </summary>
        public virtual void hc(byte[] data)
        {
            if ((this.N != false))
            {
                this.g.Lu(QSU.rr(data));
            }
        }
        
        /// <summary>
        /// These empty virtual callbacks let each subclass override only the events it needs.
        /// </summary>
        public virtual void hI(string text)
        {
        }
        
        public virtual void L(string uri, string name, string fullName, bool flag)
        {
        }
        
        public virtual void hm(string text)
        {
        }
        
        public virtual void Nj(int code, string text)
        {
        }
        
        public virtual void Nh(string name, string[] values)
        {
        }
        
        public virtual void ho(string text)
        {
            if ((this.N != false))
            {
                this.g.Lu(text);
            }
        }
        
        public virtual void hF(string text)
        {
        }
        
        public virtual void hq(string text)
        {
        }
        
        public virtual void NX(string name, string value)
        {
        }
        
        public virtual void y(string uri, string name, string fullName, bool flag)
        {
        }
        
        public void NB(string name, string value)
        {
        }
        
        /// <summary>
        /// Disposes the reader B, then calls the parser's hd. Use it once reading of the part is
        /// finished.
        /// </summary>
        public void Q()
        {
            this.B.Dispose();
            this.J.hd();
        }
    }
    /// <summary>
    /// Workbook part handler. It records each sheet's id under its upper-cased name and whether
    /// workbookPr selects the 1904 date system.
    /// </summary>
    internal sealed class QYr : QYo
    {
        
        private System.Collections.Hashtable sheetIds;
        
        private bool date1904 = false;
        
        public QYr(Qaz parser, object source) : 
                base(parser, source)
        {
            // Each handler passes its package part path to J.hZ in its constructor.
            this.J.hZ("xl/workbook.xml");
            this.sheetIds = new System.Collections.Hashtable();
        }
        
        /// <summary>
        /// Lookup is case-insensitive because both storing and lookup upper-case the name, so
        /// "sheet1" finds "Sheet1". An empty name or an unknown name throws QSc with code 553.
        /// </summary>
        public string Q(string sheetName)
        {
            if (QSU.rJ(sheetName))
            {
                throw new QSc(553, "You must specify a sheet name");
            }
            string key = sheetName.ToUpper();
            if (((this.sheetIds == null) 
                        || (this.sheetIds.ContainsKey(key) == false)))
            {
                throw new QSc(553, ("Sheet not exist: " + sheetName));
            }
            string sheetId = ((string)(QSk.C(this.sheetIds, key)));
            return sheetId;
        }
        
        public override void y(string uri, string name, string fullName, bool flag)
        {
            // Sheets with an empty or missing name are not recorded.
            if (name.Equals("sheet"))
            {
                string sheetName = this.B.T("name");
                string sheetId = this.B.T("id");
                if (((sheetName != null) 
                            && (sheetName.Length > 0)))
                {
                    QSk.W(this.sheetIds, sheetName.ToUpper(), sheetId);
                }
            }
            else
            {
                if (name.Equals("workbookPr"))
                {
                    // Only the exact attribute text "1" sets the flag; any other value leaves it
                    // false.
                    if ("1".Equals(this.B.T("date1904")))
                    {
                        this.date1904 = true;
                    }
                }
            }
        }

        public bool C()
        {
            bool result = this.date1904;
            return result;
        }
    }
    /// <summary>
    /// Sheet part handler that streams cells. Each closed c element adds a Cell to a buffer, and Q
    /// hands cells out one at a time, pulling more parser events only when the buffer is spent.
    /// </summary>
    internal sealed class QYL : QYo
    {
        
        private string cellType;
        
        private string cellStyle;
        
        private string dimension;
        
        private QBz columnStyles;
        
        private int currentRow = -1;
        
        private int currentColumn = -1;
        
        private QBz cells = new QBz();
        
        private QYL.Cell current = null;
        
        private int cellIndex = -1;
        
        private int phonetic = 0;
        
        public QYL(Qaz parser, object source, string sheetName, QYr workbook, QYW relations) : 
                base(parser, source)
        {
            string path = this.ResolveSheetPath(sheetName, workbook, relations);
            this.J.hZ(path);
            this.columnStyles = new QBz();
        }
        
        /// <summary>
        /// Moves to the next buffered cell. When the buffer is spent, it is replaced and J.hK is
        /// called until at least one cell arrives or the parser reports no more events. The index
        /// is set to 0, not −1, because the new first cell is read directly here. At the end,
        /// current becomes null and false is returned, after which r, H, W and A throw through
        /// EnsureCurrent.
        /// </summary>
        public bool Q()
        {
            this.cellIndex++;
            if ((this.cellIndex < this.cells.V()))
            {
                this.current = ((QYL.Cell)(this.cells.f(this.cellIndex)));
                return true;
            }
            this.cells = new QBz();
            this.cellIndex = 0;
            for (
            ; (this.cells.V() <= 0); 
            )
            {
                bool more = this.J.hK();
                if ((more == false))
                {
                    break;
                }
            }
            if ((this.cells.V() > 0))
            {
                this.current = ((QYL.Cell)(this.cells.f(this.cellIndex)));
                return true;
            }
            this.current = null;
            return false;
        }
        
        public int r()
        {
            this.EnsureCurrent();
            int column = this.current.Column;
            return column;
        }
        
        public int H()
        {
            this.EnsureCurrent();
            int row = this.current.Row;
            return row;
        }
        
        /// <summary>
        /// The type is the raw t attribute. For a numeric cell, the number format comes from the
        /// cell's own style index or, failing that, from its column's style. If that format is a
        /// date format, the type returned is "date".
        /// </summary>
        public string W(QYn styles)
        {
            this.EnsureCurrent();
            if (("n".Equals(this.current.Type) != false))
            {
                string format = null;
                if ((QSU.rJ(this.current.Style) == false))
                {
                    format = styles.V(QSU.D(this.current.Style));
                }
                else
                {
                    if ((this.current.Column < this.columnStyles.V()))
                    {
                        object style = this.columnStyles.U(this.current.Column);
                        if ((style != null))
                        {
                            format = styles.V(((int)(style)));
                        }
                    }
                }
                if ((QSU.rJ(format) == false))
                {
                    if ((this.IsDateFormat(format) != false))
                    {
                        return "date";
                    }
                }
            }
            string type = this.current.Type;
            return type;
        }
        
        /// <summary>
        /// For "s" cells the value is a zero-based index into the shared strings, so "3" returns
        /// the fourth string. Other types return the captured text unchanged.
        /// </summary>
        public string A(QYB sharedStrings)
        {
            this.EnsureCurrent();
            if ((("s".Equals(this.current.Type) != false) 
                        && (QSU.rJ(this.current.Value) == false)))
            {
                string text = sharedStrings.A(QSU.D(this.current.Value));
                return text;
            }
            string value = this.current.Value;
            return value;
        }
        
        public override void y(string uri, string name, string fullName, bool flag)
        {
            if (name.Equals("row"))
            {
                // The row's r attribute is 1-based and is stored minus one, so r="5" becomes row
                // 4.
                this.currentRow = (QSU.J(this.B.T("r")) - 1);
            }
            else
            {
                if (name.Equals("c"))
                {
                    // At each c start, g.Y(0) runs before any of this cell's text is captured. The
                    // reference, type and style are then read.
                    this.g.Y(0);
                    this.currentColumn = Qaf.f(this.B.T("r"));
                    this.cellType = this.B.T("t");
                    // A missing or empty t attribute is treated as "n".
                    if ((QSU.rJ(this.cellType) != false))
                    {
                        this.cellType = "n";
                    }
                    this.cellStyle = this.B.T("s");
                }
                else
                {
                    // Text is captured inside v, inside t unless within an rPh phonetic run, and
                    // inside extLst. L turns capture off when these close.
                    if (name.Equals("v"))
                    {
                        this.N = true;
                    }
                    else
                    {
                        if (name.Equals("dimension"))
                        {
                            this.dimension = this.B.T("ref");
                        }
                        else
                        {
                            if (name.Equals("col"))
                            {
                                string style = this.B.T("style");
                                // Columns min..max, 1-based and clamped to 1..16384, get the style
                                // at zero-based positions min−1..max−1. Example: min=2, max=3,
                                // style=5 gives columns 1 and 2 style 5. A missing min or max
                                // makes int.Parse throw.
                                int max = Math.Min(int.Parse(this.B.T("max")), 16384);
                                int min = Math.Max(int.Parse(this.B.T("min")), 1);
                                // A col element without a style attribute makes style null, and
                                // such a column keeps no style.
                                if (((style != null) && (style.Equals("") == false)))
                                {
                                    int styleIndex = int.Parse(style);
                                    for (
                                    int column = (min - 1); (column < max); 
                                    column++)
                                    {
                                        Qaf.p(this.columnStyles, column);
                                        this.columnStyles.p(styleIndex, column);
                                    }
                                }
                            }
                            else
                            {
                                if (name.Equals("rPh"))
                                {
                                    this.phonetic = 1;
                                }
                                else
                                {
                                    if ((name.Equals("t") && (this.phonetic != 1)))
                                    {
                                        this.N = true;
                                    }
                                    else
                                    {
                                        if (name.Equals("extLst"))
                                        {
                                            this.N = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Capture stops when v, t or extLst closes, and phonetic tracking ends with rPh.
        /// </summary>
        public override void L(string uri, string name, string fullName, bool flag)
        {
            if ((name.Equals("v") || ((name.Equals("t") || name.Equals("extLst")) != false)))
            {
                this.N = false;
            }
            else
            {
                if (name.Equals("rPh"))
                {
                    this.phonetic = 0;
                }
                else
                {
                    if (name.Equals("c"))
                    {
                        // A Cell is stored only when g.U() is above zero, so cells with no
                        // captured text are never returned by Q. The per-cell fields are then
                        // reset for the next c.
                        if ((this.g.U() > 0))
                        {
                            QYL.Cell cell = new QYL.Cell();
                            cell.Row = this.currentRow;
                            cell.Column = this.currentColumn;
                            cell.Value = Qaf.fV(this.g.O());
                            cell.Type = this.cellType;
                            cell.Style = this.cellStyle;
                            this.cells.Add(cell);
                        }
                        this.phonetic = 0;
                        this.cellStyle = null;
                        this.cellType = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Pulls parser events until the dimension's ref has been seen or the part ends, returning
        /// null in the second case. Cells parsed on the way stay in the buffer, so Q still returns
        /// them.
        /// </summary>
        public string Y()
        {
            for (
            ; ((this.dimension == null) 
                        && (this.J.hK() != false)); 
            )
            {
            }
            string result = this.dimension;
            return result;
        }
        
        /// <summary>
        /// Default type for a column from its style. A column with no style gives null, an empty or
        /// "@" format gives "s", a date format gives "date", and anything else gives "n".
        /// </summary>
        public string A(int column, QYn styles)
        {
            if ((column < this.columnStyles.V()))
            {
                object style = this.columnStyles.U(column);
                if ((style != null))
                {
                    string format = styles.V(((int)(style)));
                    if (((QSU.rJ(format) != false) 
                                || ("@".Equals(format) != false)))
                    {
                        return "s";
                    }
                    if ((this.IsDateFormat(format) != false))
                    {
                        return "date";
                    }
                    return "n";
                }
            }
            return null;
        }
        
        private void EnsureCurrent()
        {
            if ((this.current == null))
            {
                throw new QSc(551, "CurrentCell is null, please read first");
            }
        }
        
        /// <summary>
        /// The category comes from QxU.Xv. "Date&amp;Time" counts as a date, Qaf.r decides for
        /// "Unknown", and every other category is not a date.
        /// </summary>
        private bool IsDateFormat(string format)
        {
            if ((QSU.rJ(format) != false))
            {
                return false;
            }
            string category = QxU.Xv(format);
            if (("Date&Time".Equals(category) != false))
            {
                return true;
            }
            if (("Unknown".Equals(category) != false))
            {
                double[] number = new double[1];
                return Qaf.r(format, number, false);
            }
            return false;
        }
        
        /// <summary>
        /// Two-step lookup: name to id through QYr, then id to path through QYW. An unknown name or
        /// an empty id throws 553.
        /// </summary>
        private string ResolveSheetPath(string sheetName, QYr workbook, QYW relations)
        {
            string sheetId = workbook.Q(sheetName);
            if ((QSU.rJ(sheetId) != false))
            {
                throw new QSc(553, ((("The sheetId could not be found in workbook: " + sheetName) 
                                + ".")));
            }
            string path = relations.x(sheetId);
            return path;
        }
        /// <summary>
        /// One buffered cell. Row is zero-based, Value is the captured text after Qaf.fV, and Type
        /// and Style are the t and s attributes, with Type defaulted to "n".
        /// </summary>
        internal sealed class Cell
        {
            
            public int Row;
            
            public int Column;
            
            public string Value;
            
            public string Type;
            
            public string Style;
        }
    }
    /// <summary>
    /// Shared-strings handler. It collects each si entry's text into a list whose zero-based
    /// positions are the indices that "s" cells refer to.
    /// </summary>
    internal sealed class QYB : QYo
    {
        
        private QBz strings;
        
        private int phonetic = 0;
        
        public QYB(Qaz parser, object source) : 
                base(parser, source)
        {
            this.J.hZ("xl/sharedStrings.xml");
            this.strings = new QBz();
        }
        
        public string A(int index)
        {
            string text = ((string)(this.strings.U(index)));
            return text;
        }
        
        public override void y(string uri, string name, string fullName, bool flag)
        {
            // Every t run within one si is appended to g, except runs inside rPh, so rich text
            // with runs "ab" and "cd" becomes the single string "abcd".
            if ((name.Equals("t") && (this.phonetic != 1)))
            {
                this.N = true;
            }
            else
            {
                if (name.Equals("rPh"))
                {
                    this.phonetic = 1;
                }
            }
        }
        
        public override void L(string uri, string name, string fullName, bool flag)
        {
            if (name.Equals("t"))
            {
                this.N = false;
            }
            else
            {
                if (name.Equals("rPh"))
                {
                    this.phonetic = 0;
                }
                else
                {
                    if (name.Equals("si"))
                    {
                        // At the end of si the gathered text is stored, then g.Y(0) runs before
                        // the next entry. An si with no text still adds an entry, so later indices
                        // stay aligned with document order.
                        this.strings.Add(Qaf.fV(this.g.O()));
                        this.g.Y(0);
                        this.phonetic = 0;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Relationships handler that maps each Relationship's upper-cased Id to its Target.
    /// </summary>
    internal sealed class QYW : QYo
    {
        
        private System.Collections.Hashtable targets;
        
        public QYW(Qaz parser, object source) : 
                base(parser, source)
        {
            this.J.hZ("xl/_rels/workbook.xml.rels");
            this.targets = new System.Collections.Hashtable();
        }
        
        public override void y(string uri, string name, string fullName, bool flag)
        {
            if (name.Equals("Relationship"))
            {
                QSk.W(this.targets, this.B.T("Id").ToUpper(), this.B.T("Target"));
            }
        }
        
        /// <summary>
        /// Lookup is case-insensitive, and an unknown id throws 553. A target starting with "/" is
        /// passed to QSU.T with 1. Other targets are prefixed with "xl/", so
        /// "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
        /// </summary>
        public string x(string id)
        {
            if ((this.targets.ContainsKey(id.ToUpper()) == false))
            {
                throw new QSc(553, ("Can not find the target in workbook.xml.rels: " + id) 
                            + ".");
            }
            string target = ((string)(QSk.C(this.targets, id.ToUpper())));
            if (target.StartsWith("/"))
            {
                string path = QSU.T(target, 1);
                return path;
            }
            return "xl/" + target;
        }
    }
    internal sealed class QYn : QYo
    {
        
        private System.Collections.Hashtable numberFormats;
        
        private QBz cellFormats;
        
        /// <summary>
        /// Section is 1 inside numFmts, 2 inside cellXfs and 0 elsewhere. As a result, xf elements
        /// outside cellXfs are ignored.
        /// </summary>
        private int section = 0;
        
        public QYn(Qaz parser, object source) : 
                base(parser, source)
        {
            this.J.hZ("xl/styles.xml");
            this.numberFormats = new System.Collections.Hashtable();
            this.cellFormats = new QBz();
        }
        
        public override void y(string uri, string name, string fullName, bool flag)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 2;
            }
            else
            {
                if (name.Equals("numFmts"))
                {
                    this.section = 1;
                }
                else
                {
                    if (((this.section == 1) 
                                && name.Equals("numFmt")))
                    {
                        QSk.W(this.numberFormats, this.B.T("numFmtId"), this.B.T("formatCode"));
                    }
                    else
                    {
                        if (((this.section == 2) 
                                    && name.Equals("xf")))
                        {
                            // Each xf in cellXfs appends its numFmtId, so the list position equals
                            // the style index in a cell's s attribute; the third xf is style 2.
                            this.cellFormats.G(this.B.T("numFmtId"));
                        }
                    }
                }
            }
        }
        
        public override void L(string uri, string name, string fullName, bool flag)
        {
            if (name.Equals("cellXfs"))
            {
                this.section = 0;
            }
            else
            {
                if (name.Equals("numFmts"))
                {
                    this.section = 0;
                }
            }
        }
        
        /// <summary>
        /// Maps a style index to its numFmtId, then to format text. A custom numFmt code is checked
        /// first and wins; otherwise QxU.Xg supplies the built-in code. A missing or empty id gives
        /// null.
        /// </summary>
        public string V(int index)
        {
            string formatId = ((string)(this.cellFormats.U(index)));
            if ((QSU.rJ(formatId) != false))
            {
                return null;
            }
            if ((this.numberFormats.ContainsKey(formatId) != false))
            {
                string custom = ((string)(QSk.C(this.numberFormats, formatId)));
                return custom;
            }
            string builtIn = QxU.Xg(formatId);
            return builtIn;
        }
    }
    internal sealed class QYS
    {
        
        public static QYS n = new QYS();
        
        public string g = "auto=;indexed=;rgb=;tint=;theme=";
        
        public int R = 0;
        
        public string u = "auto=;indexed=;rgb=;tint=;theme=";
        
        public int bmk = 0;
        
        public string v = "auto=;indexed=;rgb=;tint=;theme=";
        
        public int N = 0;
        
        public string bml = "auto=;indexed=;rgb=;tint=;theme=";
        
        public int a = 0;
        
        public string j = "auto=;indexed=;rgb=;tint=;theme=";
        
        public int b = 0;
        
        public string h = "auto=;indexed=;rgb=;tint=;theme=";
        
        public int bmm = 0;
        
        public int U = 0;

        /// <summary>
        /// Copies twelve fields. U is not copied and stays 0 in the copy.
        /// </summary>
        public QYS f()
        {
            QYS copy = new QYS();
            copy.g = this.g;
            copy.R = this.R;
            copy.u = this.u;
            copy.bmk = this.bmk;
            copy.v = this.v;
            copy.N = this.N;
            copy.bml = this.bml;
            copy.a = this.a;
            copy.j = this.j;
            copy.b = this.b;
            copy.h = this.h;
            copy.bmm = this.bmm;
            return copy;
        }
        
        /// <summary>
        /// Compares the same twelve fields and leaves U out, so instances that differ only in U
        /// count as equal.
        /// </summary>
        public bool f(QYS other)
        {
            return ((this.R == other.R) 
                        && this.g.Equals(other.g) 
                        && (this.bmk == other.bmk) 
                        && this.u.Equals(other.u) 
                        && (this.N == other.N) 
                        && this.v.Equals(other.v) 
                        && (this.a == other.a) 
                        && this.bml.Equals(other.bml) 
                        && this.j.Equals(other.j) 
                        && (this.b == other.b) 
                        && this.h.Equals(other.h) 
                        && (this.bmm == other.bmm));
        }
    }
    /// <summary>
    /// Cell or range address with first and last row and column. −1 in all four fields marks an
    /// empty address.
    /// </summary>
    internal sealed class QYd
    {
        
        /// <summary>
        /// Returns the index of the first ':' or −1.
        /// </summary>
        private static int FindColon(string text)
        {
            int length = text.Length;
            for (
            int index = 0; (index < length); 
            index++)
            {
                if ((text[index] == ':'))
                {
                    return index;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Parses "A1" or "A1:C3" into range. Qaf.J packs a reference into a long, with the column
        /// in the low 32 bits and the row in the high 32 bits. Corners are ordered, so "C3:A1"
        /// gives the same range as "A1:C3". An empty name, or an empty side such as "A1:", throws
        /// 502.
        /// </summary>
        public static void A(string name, QYd range)
        {
            int colon = -1;
            if ((QSU.rJ(name) != false))
            {
                throw new QSc(502, "Cell name is null or empty");
            }
            range.W = 0;
            if ((colon = QYd.FindColon(name)) != (-1))
            {
                string first = QSU.D(name, 0, colon);
                string second = QSU.T(name, (colon + 1));
                if (((QSU.rJ(first) != false) 
                            || (QSU.rJ(second) != false)))
                {
                    throw new QSc(502, ("Invalid cell name: " + name) 
                                + ".");
                }
                long packed = Qaf.J(first);
                int firstColumn = ((int)(packed));
                int firstRow = ((int)((packed >> 32) 
                                & 4294967295L));
                packed = Qaf.J(second);
                int secondColumn = ((int)(packed));
                int secondRow = ((int)((packed >> 32) 
                                & 4294967295L));
                range.b = ((firstRow < secondRow) ? firstRow : secondRow);
                range.y = ((firstRow > secondRow) ? firstRow : secondRow);
                range.s = ((firstColumn < secondColumn) ? firstColumn : secondColumn);
                range.v = ((firstColumn > secondColumn) ? firstColumn : secondColumn);
                // W becomes 1 when rows span 0 to 1048575 or are both −1, and 2 when columns span
                // 0 to 16383 or are both −1. The column check runs last, so a range meeting both
                // ends up with 2.
                if ((((range.b == 0) 
                            && (range.y == 1048575)) 
                            || ((range.b == -1) 
                            && (range.y == -1))))
                {
                    range.W = 1;
                }
                if ((((range.s == 0) 
                            && (range.v == 16383)) 
                            || ((range.s == -1) 
                            && (range.v == -1))))
                {
                    range.W = 2;
                }
            }
            else
            {
                // A single reference sets both corners to the same cell; W stays 0 from the reset
                // above.
                string single = name;
                long packed = Qaf.J(single);
                range.v = ((int)(packed));
                range.s = range.v;
                range.y = ((int)((packed >> 32) 
                            & 4294967295L));
                range.b = range.y;
            }
        }
        
        /// <summary>
        /// Shared instance built by the private constructor, with every position −1.
        /// </summary>
        public static QYd bmn = new QYd();
        
        /// <summary>
        /// Per the five-argument constructor: b first row, s first column, v last column, y last
        /// row, and W the kind.
        /// </summary>
        public int b = -1;
        
        public int s = -1;
        
        public int v = -1;
        
        public int y = -1;
        
        public int W = 0;

        private QYd()
        {
        }
        
        public QYd(int row, int column) : 
                this(row, column, row, column, 0)
        {
        }
        
        public QYd(int firstRow, int firstColumn, int lastRow, int lastColumn) : 
                this(firstRow, firstColumn, lastRow, lastColumn, 0)
        {
        }
        
        /// <summary>
        /// Arguments come in row, column, row, column order and are stored into b, s, y, v. Unlike
        /// A, nothing reorders them.
        /// </summary>
        public QYd(int firstRow, int firstColumn, int lastRow, int lastColumn, int kind)
        {
            this.b = firstRow;
            this.s = firstColumn;
            this.v = lastColumn;
            this.y = lastRow;
            this.W = kind;
        }
        
        /// <summary>
        /// Inclusive row count: rows 2 through 4 give 3. T counts columns the same way.
        /// </summary>
        public int O()
        {
            int count = ((this.y 
                        - this.b) 
                        + 1);
            return count;
        }
        
        public int T()
        {
            int count = ((this.v 
                        - this.s) 
                        + 1);
            return count;
        }
        
        public bool V()
        {
            bool result = ((this.b == -1) 
                        && ((this.y == -1) 
                        && ((this.s == -1) 
                        && (this.v == -1))));
            return result;
        }
        
        public bool C()
        {
            bool result = ((this.b == this.y) 
                        && (this.v == this.s));
            return result;
        }
        
        /// <summary>
        /// The empty address throws 502. A single cell is named through Qaf.U and a larger range
        /// through Qaf.C.
        /// </summary>
        public string f()
        {
            if ((this.V() != false))
            {
                throw new QSc(502, "The cell name is invalid.");
            }
            if ((this.C() != false))
            {
                string cellName = Qaf.U(this.b, this.s);
                return cellName;
            }
            string rangeName = Qaf.C(this.b, this.s, this.y, this.v);
            return rangeName;
        }
    }
}
