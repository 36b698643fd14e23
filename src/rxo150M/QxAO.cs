/*
 * Holds the style tables of a spreadsheet stylesheet and writes each one as SpreadsheetML markup:
 * fonts (Qxm), fills (Qxk), borders (QxG), cell format records (Qxx) and number formats (Qxf).
 * Each table keeps its entries in insertion order. Its find-or-add method scans for an entry that
 * is equal under the entry type's own comparison and returns that entry's index, or appends the
 * new entry, so identical styles share one index. The xf record writes fontId, fillId, borderId
 * and numFmtId from its own string fields. Qxf reads and advances the static counter QxU.bqr when
 * it registers or assigns number format ids.
 */
using rxo150M;

namespace rxo150M
{
    internal sealed class Qxm
    {
        private QBz fonts;

        public Qxm()
        {
            fonts = new QBz();
        }

        /// <summary>
        /// Appends without looking for duplicates. An empty underline value G is replaced by "none"
        /// so that C leaves out the &lt;u&gt; element. O does not make this replacement, so a font
        /// with an empty G passed to O will not match one stored through T.
        /// </summary>
        public void T(Qxc font)
        {
            if (font.G.Length == 0)
            {
                font.G = "none";
            }
            fonts.Add(font);
        }

        /// <summary>
        /// Linear find-or-add. The first stored font equal to the argument under Qxc.J gives the
        /// result, so later duplicates stored through T never change it. If none matches, the
        /// argument itself is appended and the index read after the add is returned.
        /// </summary>
        public int O(Qxc font)
        {
            for (int i = 0; i < fonts.V(); i++)
            {
                if (((Qxc)fonts.U(i)).J(font))
                {
                    return i;
                }
            }

            fonts.Add(font);
            return fonts.V() - 1;
        }

        /// <summary>
        /// Returns the stored entry as object, and callers cast it to Qxc as C does.
        /// </summary>
        public object G(int index)
        {
            return fonts.U(index);
        }

        public void b()
        {
            fonts.Clear();
        }

        public int p()
        {
            return fonts.V();
        }

        /// <summary>
        /// Writes one &lt;font&gt; element per stored font, in insertion order. Children go in a
        /// fixed order: &lt;u&gt;; then vertAlign, strike, b and i; then the size and name part;
        /// then color; then the raw text in k. For a font with t = "1", G = "single" and everything
        /// else default, the output starts &lt;font&gt;&lt;u val="single" /&gt;&lt;b /&gt; and then
        /// the size and name part. It has no color element, because l still holds its default.
        /// </summary>
        public string C()
        {
            var builder = new ier();
            for (int index = 0; index < fonts.V(); index++)
            {
                var font = (Qxc)fonts.U(index);
                builder.Lu("<font>");
                string vertAlign = "";
                // vertAlign is written only when q is non-empty, and strike, b and i only when
                // their flag is exactly "1".
                if (!font.q.Equals(""))
                {
                    vertAlign = Qaf.Q("<vertAlign val=\"{0}\" />", font.q);
                }

                string strike = "";
                if (font.I.Equals("1"))
                {
                    strike = "<strike />";
                }

                string bold = "";
                if (font.t.Equals("1"))
                {
                    bold = "<b />";
                }

                string italic = "";
                if (font.H.Equals("1"))
                {
                    italic = "<i />";
                }

                if (!font.G.Equals("none"))
                {
                    builder.Lu("<u val=\"" + font.G + "\" />");
                }

                builder.Lu(vertAlign + strike + bold + italic);
                builder.Lu(Qaf.H("<sz val=\"{0}\" /> <name val=\"{1}\" />", font.M, font.R));
                // The default color string in l counts as no color, so an untouched font gets no
                // color element.
                if (!font.l.Equals("auto=;indexed=;rgb=;tint=;theme="))
                {
                    builder.Lu(Qaf.H("color", font.l));
                }

                // k is appended verbatim, so any markup it holds lands inside <font> after the
                // color.
                builder.Lu(font.k);
                builder.Lu("</font>");
            }

            return builder.O();
        }
    }

    internal sealed class Qxc
    {
        /// <summary>
        /// Value equality over all nine fields, using ordinal, case-sensitive string comparison; a
        /// null argument gives false. Each field must be non-null, or the Equals call throws
        /// NullReferenceException.
        /// </summary>
        public bool J(Qxc other)
        {
            if (other == null)
            {
                return false;
            }

            return M.Equals(other.M) && R.Equals(other.R) && this.H.Equals(other.H) && t.Equals(other.t) && I.Equals(other.I) && q.Equals(other.q) && l.Equals(other.l) && G.Equals(other.G) && k.Equals(other.k);
        }

        /// <summary>
        /// Concatenating the integer 11 with an empty string gives the text "11".
        /// </summary>
        public string M = 11 + "";

        public string R = "Calibri";

        public string H = "0";

        public string t = "0";

        public string I = "0";

        public string q = "";

        /// <summary>
        /// The serializer treats this exact text as "no color", so any other value, even one that
        /// differs only in spacing, produces a color element.
        /// </summary>
        public string l = "auto=;indexed=;rgb=;tint=;theme=";

        public string G = "";

        public string k = "";
    }

    /// <summary>
    /// Fill table built the same way as the font table: A appends without a duplicate check, and V
    /// is the find-or-add.
    /// </summary>
    internal sealed class Qxk
    {
        private QBz fills;

        public Qxk()
        {
            fills = new QBz();
        }

        public void A(QxV fill)
        {
            fills.Add(fill);
        }

        /// <summary>
        /// Returns the index of the first stored fill equal under QxV.e, or appends the argument
        /// and returns the index read after the add.
        /// </summary>
        public int V(QxV fill)
        {
            for (int i = 0; i < fills.V(); i++)
            {
                if (((QxV)fills.U(i)).e(fill))
                {
                    return i;
                }
            }

            fills.Add(fill);
            return fills.V() - 1;
        }

        public object b(int index)
        {
            return fills.U(index);
        }

        public void x()
        {
            fills.Clear();
        }

        public int b()
        {
            return fills.V();
        }

        /// <summary>
        /// Writes each fill as &lt;fill&gt; around one &lt;patternFill&gt; whose patternType comes
        /// from V. Unlike font color, fgColor (K) and bgColor (G) are always passed on even when
        /// they hold the default text. M is appended verbatim after &lt;/patternFill&gt;.
        /// </summary>
        public string W()
        {
            var builder = new ier();
            for (int index = 0; index < fills.V(); index++)
            {
                var fill = (QxV)fills.U(index);
                builder.Lu("<fill>");
                builder.Lu(Qaf.Q(" <patternFill patternType=\"{0}\">", fill.V));
                builder.Lu(Qaf.H("fgColor", fill.K));
                builder.Lu(Qaf.H("bgColor", fill.G));
                builder.Lu("</patternFill>");
                builder.Lu(fill.M);
                builder.Lu("</fill>");
            }

            return builder.O();
        }
    }

    internal sealed class QxV
    {
        /// <summary>
        /// Equality over all four fields; a null argument gives false.
        /// </summary>
        public bool e(QxV other)
        {
            if (other == null)
            {
                return false;
            }

            return K.Equals(other.K) && G.Equals(other.G) && V.Equals(other.V) && M.Equals(other.M);
        }

        public string V = "none";

        public string K = "auto=;indexed=;rgb=;tint=;theme=";

        public string G = "auto=;indexed=;rgb=;tint=;theme=";

        public string M = "";
    }

    internal sealed class QxG
    {
        private QBz borders;

        public QxG()
        {
            borders = new QBz();
        }

        /// <summary>
        /// Builds one edge element: the opening tag from edge and style, the color part from color,
        /// and a closing tag named after the same edge, so the opening and closing names always
        /// match.
        /// </summary>
        private string BuildEdge(string edge, string style, string color)
        {
            ier builder = new ier();
            builder.Lu(Qaf.H("<{0} style=\"{1}\">", edge, style));
            builder.Lu(Qaf.H("color", color));
            builder.Lu("</" + edge + ">");
            return builder.O();
        }

        public void r(QxY border)
        {
            borders.Add(border);
        }

        /// <summary>
        /// Find-or-add for borders using QxY.Y. The first equal stored border wins; otherwise the
        /// argument is appended.
        /// </summary>
        public int T(QxY border)
        {
            for (int i = 0; i < borders.V(); i++)
            {
                if (((QxY)borders.U(i)).Y(border))
                {
                    return i;
                }
            }

            borders.Add(border);
            return borders.V() - 1;
        }

        public object e(int index)
        {
            return borders.U(index);
        }

        public void U()
        {
            borders.Clear();
        }

        public int W()
        {
            return borders.V();
        }

        /// <summary>
        /// Writes each border. diagonalDown comes from e, diagonalUp from H and outline from p,
        /// each only when true. All four edges are always written, in the order left, right, top,
        /// bottom, followed by h verbatim.
        /// </summary>
        public string J()
        {
            var builder = new ier();
            for (int index = 0; index < borders.V(); index++)
            {
                var border = (QxY)borders.U(index);
                builder.Lu("<border");
                if (border.e)
                {
                    builder.Lu(" diagonalDown=\"1\"");
                }

                if (border.H)
                {
                    builder.Lu(" diagonalUp=\"1\"");
                }

                if (border.p)
                {
                    builder.Lu(" outline=\"1\"");
                }

                builder.Lu(">");
                builder.Lu(this.BuildEdge("left", border.T.K, border.T.e));
                builder.Lu(this.BuildEdge("right", border.G.K, border.G.e));
                builder.Lu(this.BuildEdge("top", border.i.K, border.i.e));
                builder.Lu(this.BuildEdge("bottom", border.v.K, border.v.e));
                builder.Lu(border.h);
                builder.Lu("</border>");
            }

            return builder.O();
        }
    }

    internal sealed class QxY
    {
        /// <summary>
        /// The edge fields start null, and the constructor gives each a fresh Qxa, so Y and the
        /// serializer can read every edge of a newly built border.
        /// </summary>
        public QxY()
        {
            this.T = new Qxa();
            G = new Qxa();
            i = new Qxa();
            v = new Qxa();
        }

        public bool Y(QxY other)
        {
            if (other == null)
            {
                return false;
            }

            // Two borders are equal when all four edges match under Qxa.f, h has the same text and
            // the three flags agree.
            return this.T.f(other.T) && G.f(other.G) && i.f(other.i) && v.f(other.v) && h.Equals(other.h) && this.H == other.H && this.e == other.e && p == other.p;
        }

        public Qxa T = null;

        public Qxa G = null;

        public Qxa i = null;

        public Qxa v = null;

        public string h = "";

        public bool H = false;

        public bool p = false;

        public bool e = false;
    }

    /// <summary>
    /// One border edge: K is the text written to the style attribute and e is the color text. They
    /// start as "none" and the default color string.
    /// </summary>
    internal sealed class Qxa
    {
        public string K = "none";

        public string e = "auto=;indexed=;rgb=;tint=;theme=";

        public bool f(Qxa other)
        {
            if (other == null)
            {
                return false;
            }

            return K.Equals(other.K) && this.e.Equals(other.e);
        }
    }

    /// <summary>
    /// Table of cell format records; K is public, so callers can also reach the list directly.
    /// </summary>
    internal sealed class Qxx
    {
        public QBz K;

        public Qxx()
        {
            K = new QBz();
        }

        public void U(QxH style)
        {
            K.Add(style);
        }

        /// <summary>
        /// Find-or-add using QxH.A. A does not compare the apply flags or n, so the returned index
        /// can point to a stored record whose flags differ from the argument's.
        /// </summary>
        public int J(QxH style)
        {
            for (int i = 0; i < K.V(); i++)
            {
                if (((QxH)K.U(i)).A(style))
                {
                    return i;
                }
            }

            K.Add(style);
            return K.V() - 1;
        }

        public object O(int index)
        {
            return K.U(index);
        }

        public void W()
        {
            K.Clear();
        }

        public int C()
        {
            return K.V();
        }

        /// <summary>
        /// Every record writes into one shared builder through QxH.H, in insertion order.
        /// </summary>
        public string r()
        {
            var builder = new ier();
            for (int index = 0; index < K.V(); index++)
            {
                QxH style = (QxH)K.U(index);
                style.H(builder);
            }

            return builder.O();
        }
    }

    internal sealed class QxH
    {
        /// <summary>
        /// Field initializers run before this body, so r, p, e and bqs end up "0" rather than their
        /// declared empty strings, while the other strings stay empty.
        /// </summary>
        public QxH()
        {
            r = "0";
            p = "0";
            e = "0";
            bqs = "0";
        }

        /// <summary>
        /// Compares the four ids (r, e, p, bqs), the alignment values, the flags x, J and I, and
        /// the raw texts O and f. The apply flags bqt, P, U, m and bqu, the text n and the flags d,
        /// v and q are not compared.
        /// </summary>
        public bool A(QxH other)
        {
            if (other == null)
            {
                return false;
            }

            return r.Equals(other.r) && e.Equals(other.e) && p.Equals(other.p) && bqs.Equals(other.bqs) && l.Equals(other.l) && x == other.x && J == other.J && I == other.I && M.Equals(other.M) && B.Equals(other.B) && W.Equals(other.W) && O.Equals(other.O) && f.Equals(other.f) && V.Equals(other.V) && u.Equals(other.u);
        }

        /// <summary>
        /// Writes one &lt;xf&gt; opening tag: an apply attribute for each true flag, then the four
        /// ids, then xfId only when n is non-empty. The alignment child follows only when bqu is
        /// true, and then O and f are appended verbatim.
        /// </summary>
        public void H(ier builder)
        {
            builder.Lu("<xf");
            if (bqt)
            {
                builder.Lu(" applyNumberFormat=\"1\"");
            }

            if (P)
            {
                builder.Lu(" applyFont=\"1\"");
            }

            if (U)
            {
                builder.Lu(" applyFill=\"1\"");
            }

            if (m)
            {
                builder.Lu(" applyBorder=\"1\"");
            }

            if (bqu)
            {
                builder.Lu(" applyAlignment=\"1\"");
            }

            // Attribute mapping: fontId from e, fillId from p, borderId from bqs and numFmtId from
            // r.
            builder.Lu(Qaf.V(" fontId=\"{0}\" fillId=\"{1}\" borderId=\"{2}\" numFmtId=\"{3}\"", e, p, bqs, r));
            if (!n.Equals(""))
            {
                builder.Lu(" xfId=\"" + n + "\"");
            }

            builder.Lu(">");
            // Alignment values are written only when bqu is set. Each attribute appears only when
            // its text is non-empty or its flag is true.
            if (bqu)
            {
                builder.Lu("<alignment ");
                if (!V.Equals(""))
                {
                    builder.Lu(" horizontal=\"" + V + "\"");
                }

                if (!u.Equals(""))
                {
                    builder.Lu(" vertical=\"" + u + "\"");
                }

                if (!l.Equals(""))
                {
                    builder.Lu(" textRotation=\"" + l + "\"");
                }

                if (x)
                {
                    builder.Lu(" wrapText=\"1\"");
                }

                if (!M.Equals(""))
                {
                    builder.Lu(" indent=\"" + M + "\"");
                }

                if (!B.Equals(""))
                {
                    builder.Lu(" relativeIndent=\"" + B + "\"");
                }

                if (J)
                {
                    builder.Lu(" justifyLastLine=\"1\"");
                }

                if (I)
                {
                    builder.Lu(" shrinkToFit=\"1\"");
                }

                if (!W.Equals(""))
                {
                    builder.Lu(" readingOrder=\"" + W + "\"");
                }

                builder.Lu("/>");
            }

            builder.Lu(O);
            builder.Lu(this.f);
            builder.Lu("");
        }

        public string r = "";

        public string e = "";

        public string p = "";

        public string bqs = "";

        public string n = "";

        public bool d = false;

        public bool v = false;

        public bool bqt = false;

        public bool P = false;

        public bool U = false;

        public bool m = false;

        public bool bqu = false;

        public bool q = false;

        public bool x = false;

        public bool J = false;

        public bool I = false;

        public string l = "";

        public string V = "";

        public string u = "";

        public string M = "";

        public string B = "";

        public string W = "";

        public string O = "";

        public string f = "";
    }

    internal sealed class Qxf
    {
        private QBz formats;

        public Qxf()
        {
            formats = new QBz();
        }

        /// <summary>
        /// Registers a format as given, with no duplicate check. If its code g is empty and QxU.Xg
        /// returns non-null for its id, that result becomes the code. A non-empty id must parse as
        /// an integer, or int.Parse throws FormatException before the format is stored.
        /// </summary>
        public void W(QxP format)
        {
            if (format.g.Length == 0)
            {
                string builtInCode = QxU.Xg(format.R);
                if (builtInCode != null)
                {
                    format.g = builtInCode;
                }
            }

            if (!format.R.Equals(""))
            {
                int formatId = int.Parse(format.R);
                // Keeps QxU.bqr above every registered id, so ids assigned later by C do not
                // repeat one. With bqr at 200, registering id "250" sets it to 251, while id "120"
                // leaves it at 200.
                if (formatId >= QxU.bqr)
                {
                    QxU.bqr = formatId + 1;
                }
            }

            formats.Add(format);
        }

        /// <summary>
        /// Resolves a format code to an id. An empty code or "0" gives "0", and a non-null result
        /// from QxU.Xu is returned as is. Otherwise the first stored format with the same code
        /// supplies its id, and only when none matches is the argument stored.
        /// </summary>
        public string C(QxP format)
        {
            if (format.g.Equals("") || format.g.Equals("0"))
            {
                return "0";
            }

            string builtInId = QxU.Xu(format.g);
            if (builtInId != null)
            {
                return builtInId;
            }

            for (int i = 0; i < formats.V(); i++)
            {
                QxP existing = (QxP)formats.U(i);
                if (existing.g.Equals(format.g))
                {
                    return existing.R;
                }
            }

            // An id already set by the caller is kept and the counter is left alone. Otherwise the
            // counter's value becomes the id and the counter advances: with bqr at 251, the format
            // gets "251" and bqr becomes 252.
            if (format.R.Equals(""))
            {
                format.R = QxU.bqr + "";
                QxU.bqr++;
            }

            formats.Add(format);
            return format.R;
        }

        /// <summary>
        /// Reverse lookup from id to code. An empty id, and an id found neither through QxU.Xg nor
        /// among the stored formats, both give "0".
        /// </summary>
        public string r(string formatId)
        {
            if (formatId.Equals(""))
            {
                return "0";
            }

            string builtInCode = QxU.Xg(formatId);
            if (builtInCode != null)
            {
                return builtInCode;
            }

            for (int i = 0; i < formats.V(); i++)
            {
                QxP existing = (QxP)formats.U(i);
                if (existing.R.Equals(formatId))
                {
                    return existing.g;
                }
            }

            return "0";
        }

        public void e()
        {
            formats.Clear();
        }

        public int J()
        {
            return formats.V();
        }

        /// <summary>
        /// Writes one &lt;numFmt&gt; per stored format in insertion order, whether it was added
        /// through W or through C.
        /// </summary>
        public string x()
        {
            var builder = new ier();
            for (int index = 0; index < formats.V(); index++)
            {
                builder.Lu(Qaf.H("<numFmt numFmtId=\"{0}\" formatCode=\"{1}\" />", ((QxP)formats.U(index)).R, ((QxP)formats.U(index)).g));
            }

            return builder.O();
        }
    }

    /// <summary>
    /// Pairs an id R with a format code g, both stored exactly as given.
    /// </summary>
    internal sealed class QxP
    {
        public string R = "";

        public string g = "";

        public QxP(string id, string txt)
        {
            R = id;
            g = txt;
        }
    }
}
