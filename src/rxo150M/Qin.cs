/*
 * Reader that reads workbook cells one at a time through f rather than streaming them. The
 * constructor calls f.ev(), takes r from f.A() and calls b(), so the bounds are set before any
 * read. Each cell read positions f with R at row w, or at column w in vertical layouts, and then
 * reads ey.
 */
using System;

namespace rxo150M
{
    internal sealed class Qin : QiW
    {
        public Qin(Hm a) : base(a)
        {
            this.f.ev();
            this.r = Qik.H(this.f.A());
            this.b();
        }
        /// <summary>
        /// Advances w until it passes bfd or reaches a row that is kept; with skipEmpty, rows for
        /// which A() is true are passed over without counting in X.
        /// </summary>
        public override bool vP(bool skipEmpty)
        {
            lock (Qim.Q)
            {
                while (true)
                {
                    w++;
                    if (w > bfd)
                    {
                        return false;
                    }
                    if (!(skipEmpty && A()))
                    {
                        X++;
                        return true;
                    }
                }
            }
        }
        public override string va(int index)
        {
            lock (Qim.Q)
            {
                // In vertical layouts the arguments swap: index counts rows from bfc.bey, and w is
                // the column.
                if (K == Qim.oo.None || K == Qim.oo.Top)
                {
                    this.f.R(w, bfc.c + index, 1, 1);
                }
                else
                {
                    this.f.R(index + bfc.bey, w, 1, 1);
                }
                string value = this.f.ey();
                if (value == null)
                {
                    if (B)
                    {
                        value = "";
                    }
                }
                else if (value.Trim().Equals(""))
                {
                    if (V)
                    {
                        value = null;
                    }
                }
                else
                {
                    value = this.r(value, this.e(this.f), U);
                }
                return value;
            }
        }
        public override Qim.od vw(int index)
        {
            lock (Qim.Q)
            {
                if (K == Qim.oo.None || K == Qim.oo.Top)
                {
                    this.f.R(w, bfc.c + index, 1, 1);
                }
                else
                {
                    this.f.R(index + bfc.bey, w, 1, 1);
                }
                return this.e(this.f);
            }
        }
        public override void va()
        {
        }
        /// <summary>
        /// -1 resets w through e(); any other value sets w directly, so the next vP reads the row
        /// after it.
        /// </summary>
        public override void vZ(int position)
        {
            lock (Qim.Q)
            {
                if (position == -1)
                {
                    this.e();
                }
                else
                {
                    w = position;
                }
            }
        }
        /// <summary>
        /// Only horizontal layouts test rows: f is positioned at row w, column 1, and z() decides;
        /// vertical layouts never report a skip.
        /// </summary>
        public bool A()
        {
            lock (Qim.Q)
            {
                if (K == Qim.oo.Top || K == Qim.oo.None)
                {
                    this.f.R(w, 1, 1, 1);
                    return this.f.z();
                }
                return false;
            }
        }
    }
}
