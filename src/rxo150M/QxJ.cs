using System;
using rxo150M;

namespace rxo150M
{
    internal sealed class QxJ : Qae
    {
        /// <summary>
        /// 批注节点的属性
        /// </summary>
        private QxJ.du shape;

        /// <summary>
        /// 批注布局
        /// </summary>
        private string shapeLayout;

        /// <summary>
        /// Text from M() at the end of v:shapetype, written back by k after the layout text.
        /// </summary>
        private string shapeType;
        /// <summary>
        /// Receives each Note shape through M, and supplies the text that k places after the layout
        /// and type through tA.
        /// </summary>
        private QaT owner;

        /// <summary>
        /// 1 : o:shapelayout   2 : v:shapetype  3: v:shape   4 : v:shape -> x:ClientData 
        /// </summary>
        private int state = 0;

        /// <summary>
        /// 构造函数.
        /// </summary>
        public QxJ(QaT a)
        {
            owner = a;
        }

        /// <summary>
        /// 开始读取xml
        /// </summary>
        protected internal override void c(string localName, string qualifiedName, string namespaceUri, bool isEmpty)
        {
            // Start callback. o:shapelayout and v:shapetype set state 1 or 2 and call r(). v:shape
            // sets state 3 and starts a new du from five attributes. x:ClientData moves to state 4
            // only from inside a shape. textbox, fill, shadow, path and AutoFill call r() whatever
            // the state, so their end callbacks can read M().
            if (qualifiedName.Equals("o:shapelayout"))
            {
                this.state = 1;
                this.r();
            }
            else
            {
                if (qualifiedName.Equals("v:shapetype"))
                {
                    this.state = 2;
                    this.r();
                }
                else
                {
                    if (qualifiedName.Equals("v:shape"))
                    {
                        this.state = 3;
                        // Each v:shape start replaces the previous du. A Note shape has already
                        // been passed to the owner at its end, and any other shape is simply
                        // dropped.
                        shape = new QxJ.du();
                        shape.C(A("id"));
                        shape.H(A("fillcolor"));
                        shape.l(A("type"));
                        shape.fE(A("style"));
                        shape.b(A("o:insetmode"));
                    }
                    else
                    {
                        if (qualifiedName.Equals("x:ClientData") && this.state == 3)
                        {
                            this.state = 4;
                        }
                        else
                        {
                            if ((qualifiedName.Equals("v:textbox") || qualifiedName.Equals("v:fill")) || qualifiedName.Equals("v:shadow") || qualifiedName.Equals("v:path") || qualifiedName.Equals("x:AutoFill"))
                            {
                                this.r();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取结束
        /// </summary>
        protected internal override void I(string localName, string qualifiedName, string namespaceUri, bool isEmpty)
        {
            // End callback. Its branches check state, so shape children are stored only inside a
            // v:shape (state 3) and ClientData children only inside x:ClientData (state 4). Ends
            // met in any other state are ignored.
            if (qualifiedName.Equals("o:shapelayout"))
            {
                this.state = 0;
                shapeLayout = M();
            }
            else
            {
                if (qualifiedName.Equals("v:shapetype"))
                {
                    this.state = 0;
                    shapeType = M();
                }
                else
                {
                    if (qualifiedName.Equals("v:shape"))
                    {
                        this.state = 0;
                        // A shape whose ClientData never set ObjectType returns null here, and
                        // "Note".Equals(null) is false, so such shapes are not registered. The
                        // owner receives the row, the column and the shape.
                        if ("Note".Equals(shape.f()))
                        {
                            owner.M(shape.C(), shape.x(), shape);
                        }
                    }
                    else
                    {
                        if (qualifiedName.Equals("x:ClientData") && this.state == 4)
                        {
                            // Setting state back to 3 lets later v:textbox, v:fill, v:shadow or
                            // v:path ends in the same shape still be stored.
                            shape.f(A("ObjectType"));
                            this.state = 3;
                        }
                        else
                        {
                            if (qualifiedName.Equals("x:Anchor") && this.state == 4)
                            {
                                // The anchor text is split on commas. Parts 0, 2, 4 and 6 go to
                                // the cells value and parts 1, 3, 5 and 7 to the offsets value,
                                // and U writes them back alternating between cells and offsets.
                                var anchorText = n();
                                var parts = QSU.C(anchorText, ",");
                                // Both values are built before either is stored, so any exception
                                // leaves the shape's earlier anchors in place. That includes
                                // indexing past the parts when there are fewer than eight, or a
                                // failed conversion. The exception is caught and discarded.
                                try
                                {
                                    var cells = new QYd(QSU.J(parts[2]), QSU.J(parts[0]), QSU.J(parts[6]), QSU.J(parts[4]));
                                    var offsets = new QYd(QSU.J(parts[3]), QSU.J(parts[1]), QSU.J(parts[7]), QSU.J(parts[5]));
                                    shape.Q(cells);
                                    shape.V(offsets);
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                            else
                            {
                                // Row and column are stored after conversion by QSU.J, and a shape
                                // without them keeps -1.
                                if (qualifiedName.Equals("x:Row") && this.state == 4)
                                {
                                    shape.S(QSU.J(n()));
                                }
                                else
                                {
                                    if (qualifiedName.Equals("x:Column") && this.state == 4)
                                    {
                                        shape.T(QSU.J(n()));
                                    }
                                    else
                                    {
                                        // textbox, fill, shadow and path are taken only directly
                                        // inside the shape (state 3), not inside ClientData, while
                                        // AutoFill is taken only inside ClientData.
                                        if (qualifiedName.Equals("v:textbox") && this.state == 3)
                                        {
                                            shape.n(M());
                                        }
                                        else
                                        {
                                            if (qualifiedName.Equals("v:fill") && this.state == 3)
                                            {
                                                shape.Y(M());
                                            }
                                            else
                                            {
                                                if (qualifiedName.Equals("v:shadow") && this.state == 3)
                                                {
                                                    shape.U(M());
                                                }
                                                else
                                                {
                                                    if (qualifiedName.Equals("v:path") && this.state == 3)
                                                    {
                                                        shape.A(M());
                                                    }
                                                    else
                                                    {
                                                        if (qualifiedName.Equals("x:AutoFill") && this.state == 4)
                                                        {
                                                            shape.z(M());
                                                        }
                                                    }
                                                }
                                            }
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
        /// Builds the output in this order: an &lt;xml&gt; root declaring the o, v and x prefixes;
        /// the saved layout and type text when QSU.rJ returns false for them; the owner's tA()
        /// text; and the closing tag.
        /// </summary>
        public string k()
        {
            var builder = new ier();
            builder.Lu("<xml xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\">");
            if (!QSU.rJ(shapeLayout))
            {
                builder.Lu(shapeLayout);
            }

            if (!QSU.rJ(shapeType))
            {
                builder.Lu(shapeType);
            }

            builder.Lu(owner.tA());
            builder.Lu("</xml>");
            return builder.O();
        }

        /// <summary>
        /// One VML shape's data: the attributes and child text captured by the reader, its row and
        /// column, and two anchor values, one for cells and one for offsets.
        /// </summary>
        public sealed class du
        {
            public string f()
            {
                return objectType;
            }

            public int C()
            {
                return row;
            }

            public int x()
            {
                return column;
            }

            public void f(string value)
            {
                objectType = value;
            }

            public void S(int value)
            {
                row = value;
            }

            public void T(int value)
            {
                column = value;
            }

            public void Q(QYd value)
            {
                anchorCells = value;
            }

            public void V(QYd value)
            {
                anchorOffsets = value;
            }

            public void C(string value)
            {
                shapeId = value;
            }

            public void l(string value)
            {
                shapeType = value;
            }

            public void H(string value)
            {
                fillColor = value;
            }

            public void b(string value)
            {
                insetMode = value;
            }

            public void Y(string value)
            {
                fill = value;
            }

            public void U(string value)
            {
                shadow = value;
            }

            public void A(string value)
            {
                path = value;
            }

            public void n(string value)
            {
                textbox = value;
            }

            public void z(string value)
            {
                autoFill = value;
            }

            public void fE(string value)
            {
                style = value;
            }

            /// <summary>
            /// Shifts the column by delta when it is at or after start: with start 3 and delta 2,
            /// column 5 becomes 7 while column 2 stays. The anchor's s and v move together under
            /// the same test on s, and only when anchorCells.V() is false. The anchor resets to
            /// QYd.bmn if s drops below 0, for example s at 3 with delta -4.
            /// </summary>
            public void H(int start, int delta)
            {
                if (column >= start)
                {
                    column += delta;
                }

                if (!anchorCells.V() && anchorCells.s >= start)
                {
                    anchorCells.s += delta;
                    anchorCells.v += delta;
                    if (anchorCells.s < 0)
                    {
                        anchorCells = QYd.bmn;
                    }
                }
            }

            /// <summary>
            /// Applies the same rule as H to rows. The row, and the anchor's b and y values, move
            /// when at or after start, and the anchor resets to QYd.bmn once b goes below 0.
            /// </summary>
            public void r(int start, int delta)
            {
                if (row >= start)
                {
                    row += delta;
                }

                if (!anchorCells.V() && anchorCells.b >= start)
                {
                    anchorCells.b += delta;
                    anchorCells.y += delta;
                    if (anchorCells.b < 0)
                    {
                        anchorCells = QYd.bmn;
                    }
                }
            }

            /// <summary>
            /// 输出vml
            /// </summary>
            public string U()
            {
                // Writes the shape. Each attribute appears only when QSU.rJ returns false for it.
                // Then come the fill, shadow, path and textbox text in that order, then a
                // ClientData block that always writes ObjectType "Note".
                var builder = new ier();
                builder.Lu("<v:shape");
                if (!QSU.rJ(fillColor))
                {
                    builder.Lu(Qaf.Q(" fillcolor=\"{0}\"", fillColor));
                }

                if (!QSU.rJ(shapeId))
                {
                    builder.Lu(Qaf.Q(" id=\"{0}\"", shapeId));
                }

                if (!QSU.rJ(insetMode))
                {
                    builder.Lu(Qaf.Q(" o:insetmode=\"{0}\"", insetMode));
                }

                if (!QSU.rJ(style))
                {
                    builder.Lu(Qaf.Q(" style=\"{0}\"", style));
                }

                if (!QSU.rJ(shapeType))
                {
                    builder.Lu(Qaf.Q(" type=\"{0}\"", shapeType));
                }

                builder.Lu(">");
                if (!QSU.rJ(fill))
                {
                    builder.Lu(fill);
                }

                if (!QSU.rJ(shadow))
                {
                    builder.Lu(shadow);
                }

                if (!QSU.rJ(path))
                {
                    builder.Lu(path);
                }

                if (!QSU.rJ(textbox))
                {
                    builder.Lu(textbox);
                }

                builder.Lu("<x:ClientData ObjectType=\"Note\">");
                // The anchor is written only when V() is false for both anchor values, as eight
                // numbers alternating between cells and offsets.
                if (!anchorCells.V() && !anchorOffsets.V())
                {
                    builder.Lu("<x:Anchor>");
                    builder.Lu(anchorCells.s).Lu(", ").Lu(anchorOffsets.s).Lu(", ").Lu(anchorCells.b).Lu(", ").Lu(anchorOffsets.b)
                        .Lu(", ");
                    builder.Lu(anchorCells.v).Lu(", ").Lu(anchorOffsets.v).Lu(", ").Lu(anchorCells.y).Lu(", ")
                        .Lu(anchorOffsets.y);
                    builder.Lu("</x:Anchor>");
                }

                if (!QSU.rJ(autoFill))
                {
                    builder.Lu(autoFill);
                }

                // Row and column are always written, as -1 if never set.
                builder.Lu("<x:Row>").Lu(row).Lu("</x:Row>");
                builder.Lu("<x:Column>").Lu(column).Lu("</x:Column>");
                builder.Lu("</x:ClientData>");
                builder.Lu("</v:shape>");
                return builder.O();
            }

            /// <summary>
            /// Row and column start at -1 and keep that value until x:Row or x:Column is read.
            /// </summary>
            private int row = -1;

            private string objectType;

            private string shapeId;

            private string shapeType;

            private string style;

            private string fillColor;

            private string insetMode;

            private string fill;

            private string shadow;

            private string path;

            private string textbox;

            private int column = -1;

            private string autoFill;

            /// <summary>
            /// Both anchors start as QYd.bmn, and H and r also return anchorCells to this value
            /// when a shift takes it below zero.
            /// </summary>
            private QYd anchorCells = QYd.bmn;

            private QYd anchorOffsets = QYd.bmn;
        }
    }
}
