/*
 * Base reader that walks a sheet one row at a time, or one column at a time for Left and
 * NoneVertical headers, tracking position w within the region bfc up to the end bound bfd. The
 * constructor gathers the workbook, read modes, header location and region. A subclass then sets r
 * and calls b() to fix the bounds before reading, and overrides vP to advance w and va, vw and vE
 * to read cells.
 */
using System;

namespace rxo150M
{
    internal abstract class QiW : Qim
    {
        protected internal Qix f;
        protected internal Qik bfc;
        protected internal Qik r;
        protected internal string p;
        protected internal string g;
        /// <summary>
        /// V makes whitespace-only cell values read as null; B makes missing values read as an
        /// empty string.
        /// </summary>
        protected internal bool V = false;
        protected internal bool B = false;
        protected internal bool U = false;
        protected internal int bfd = 0;
        protected internal int I = 0;
        protected internal Qim.oo K = Qim.oo.None;
        /// <summary>
        /// X counts rows returned by vP; w is the current row, or the current column in vertical
        /// layouts.
        /// </summary>
        protected internal int X = 0;
        protected internal int w = -1;
        internal string[] bfe = null;

        /// <summary>
        /// Falls back to f(a) when D(a, false) returns null; both read modes match their input
        /// case-insensitively.
        /// </summary>
        public QiW(Hm a)
        {
            f = D(a, false);
            if (f == null)
            {
                f = this.f(a);
            }
            string emptyMode = a.us("emptyvaluereadmode");
            if (!Wo.sE(emptyMode) && emptyMode.ToLower().Equals("readasnull"))
            {
                V = true;
            }
            string nullMode = a.us("nullvaluereadmode");
            if (!Wo.sE(nullMode) && nullMode.ToLower().Equals("readasempty"))
            {
                B = true;
            }
            K = J(a);
            U = f.eK();
            bfc = Qik.H(M(a.us("sheet"), f));
            p = f.G();
            g = a.us("file");
        }

        public virtual bool vP(bool skipEmpty)
        {
            return false;
        }

        public virtual string va(int index)
        {
            return null;
        }

        public virtual Qim.od vw(int index)
        {
            return Qim.od.String;
        }

        public virtual Qim.od vE(int index)
        {
            return Qim.od.String;
        }

        public virtual void va()
        {
        }

        public virtual void vZ(int position)
        {
        }

        /// <summary>
        /// Resets w to just before the first data position; with Top or Left the header itself is
        /// skipped, since vP increments w before reading.
        /// </summary>
        public void e()
        {
            lock (Qim.Q)
            {
                switch (K)
                {
                    case Qim.oo.None:
                        w = bfc.bey - 1;
                        break;
                    case Qim.oo.Top:
                        w = bfc.bey;
                        break;
                    case Qim.oo.NoneVertical:
                        w = bfc.c - 1;
                        break;
                    case Qim.oo.Left:
                        w = bfc.c;
                        break;
                }
            }
        }

        public int J()
        {
            lock (Qim.Q)
            {
                return w;
            }
        }

        public int x()
        {
            return X;
        }

        /// <summary>
        /// True when w is on the header row for Top or the header column for Left; other header
        /// locations never count.
        /// </summary>
        public bool Y()
        {
            lock (Qim.Q)
            {
                if (K == Qim.oo.Left)
                {
                    return w == bfc.c;
                }
                if (K == Qim.oo.Top)
                {
                    return w == bfc.bey;
                }
                return false;
            }
        }

        public Qim.oo Q()
        {
            return K;
        }

        public int A()
        {
            return I;
        }

        /// <summary>
        /// Names are built once and cached in bfe, so later changes to bfc leave them as they were.
        /// Horizontal layouts get column letters from Qif.p (bfc.c 2 gives C), vertical ones R plus
        /// a one-based row number.
        /// </summary>
        public string[] k()
        {
            if (bfe != null)
            {
                return bfe;
            }
            bfe = new string[0];
            switch (K)
            {
                case Qim.oo.Top:
                case Qim.oo.None:
                    if (bfc.O() > 0)
                    {
                        bfe = new string[bfc.O()];
                    }
                    for (int index = 0; index < bfe.Length; index++)
                    {
                        bfe[index] = Qif.p(bfc.c + index);
                    }
                    break;
                case Qim.oo.Left:
                case Qim.oo.NoneVertical:
                    if (bfc.W() > 0)
                    {
                        bfe = new string[bfc.W()];
                    }
                    for (int index = 0; index < bfe.Length; index++)
                    {
                        bfe[index] = "R" + (bfc.bey + index + 1).ToString();
                    }
                    break;
            }
            return bfe;
        }

        public void b()
        {
            lock (Qim.Q)
            {
                bfc = J(bfc, r);
                switch (K)
                {
                    case Qim.oo.Top:
                    case Qim.oo.None:
                        bfd = bfc.d;
                        I = bfc.O();
                        w = bfc.bey - 1;
                        break;
                    case Qim.oo.Left:
                    case Qim.oo.NoneVertical:
                        bfd = bfc.s;
                        I = bfc.W();
                        w = bfc.c - 1;
                        break;
                }
            }
        }
    }
}
