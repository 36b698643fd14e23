/*
 * Streams worksheet cells from an imV reader in row order and groups them into rows for QiW. Each
 * vP call collects the next populated row into currentCells and keeps the first cell of the
 * following row in pendingCell for the next call. Cells outside columns bfc.c to bfc.s are
 * ignored, and a backward vZ reopens the stream from the start.
 */
using System;

namespace rxo150M
{
    internal sealed class Qid : QiW, QiS
    {
        internal sealed class CellInfo
        {
            public int Row;
            public int Column;
            public string Value;
            public string Type;
        }
        private imV sheetReader;
        private Qid.CellInfo[] currentCells;
        /// <summary>
        /// Cell read ahead that belongs to a later row than the one last returned; null before the
        /// first read and after a rewind.
        /// </summary>
        private Qid.CellInfo pendingCell;
        private string logFile;
        /// <summary>
        /// b() needs r from the Dimension value, and currentCells can be sized only after b() has
        /// set I.
        /// </summary>
        public Qid(Hm a) : base(a)
        {
            this.sheetReader = new imV();
            this.logFile = a.us("logfile");
            this.sheetReader.G(this.g, this.p);
            this.r = Qik.H(this.sheetReader.l("Dimension"));
            this.b();
            this.currentCells = new Qid.CellInfo[this.I];
        }
        public override bool vP(bool skipEmpty)
        {
            lock (Qim.Q)
            {
                this.w++;
                if (this.pendingCell != null)
                {
                    // Rows with no cells are skipped by jumping w to the pending cell's row,
                    // whatever skipEmpty says.
                    if (this.w < this.pendingCell.Row)
                    {
                        this.w = this.pendingCell.Row;
                    }
                    this.currentCells = new Qid.CellInfo[this.I];
                    if (this.w == this.pendingCell.Row)
                    {
                        this.currentCells[this.pendingCell.Column - this.bfc.c] = this.pendingCell;
                    }
                }
                while (this.sheetReader.p())
                {
                    if (this.w > this.bfd)
                    {
                        return false;
                    }
                    // Cells on rows before w, such as those passed over after a forward vZ, are
                    // dropped.
                    if (this.w <= this.sheetReader.M())
                    {
                        if (this.bfc.s < this.sheetReader.C() || this.bfc.c > this.sheetReader.C())
                        {
                            continue;
                        }
                        this.pendingCell = new Qid.CellInfo();
                        this.pendingCell.Column = this.sheetReader.C();
                        this.pendingCell.Row = this.sheetReader.M();
                        this.pendingCell.Value = this.sheetReader.D();
                        this.pendingCell.Type = this.sheetReader.O();
                        // A cell on a later row completes row w; it is kept as pending and the row
                        // is returned. With cells A1, B1 and A3, the first call returns A1 and B1,
                        // and the next jumps straight to A3's row.
                        if (this.w < this.pendingCell.Row)
                        {
                            this.X++;
                            return true;
                        }
                        this.currentCells[this.pendingCell.Column - this.bfc.c] = this.pendingCell;
                    }
                }
                // At the end of the stream, the last row is still returned if its pending cell
                // sits on w.
                return this.pendingCell != null && this.w == this.pendingCell.Row;
            }
        }
        public override void va()
        {
            this.sheetReader.J();
        }
        /// <summary>
        /// Missing cells give null, or an empty string when B is set; whitespace-only values give
        /// null when V is set; other values go through r with the cell's type and U.
        /// </summary>
        public override string va(int index)
        {
            Qid.CellInfo cell = this.currentCells[index];
            string value = cell == null ? null : cell.Value;
            if (value == null)
            {
                if (this.B)
                {
                    value = "";
                }
            }
            else if (value.Trim().Equals(""))
            {
                if (this.V)
                {
                    value = null;
                }
            }
            else
            {
                value = this.r(value, Qid.GetCellType(cell.Type), this.U);
            }
            return value;
        }
        public override Qim.od vw(int index)
        {
            Qid.CellInfo cell = this.currentCells[index];
            if (cell == null)
            {
                return Qim.od.String;
            }
            return Qid.GetCellType(cell.Type);
        }
        /// <summary>
        /// Unlike vw, the type here comes from the column's format via O on the sheet reader, not
        /// from the current cell.
        /// </summary>
        public override Qim.od vE(int index)
        {
            string format = this.sheetReader.O(this.bfc.c + index);
            return Qid.GetCellType(format);
        }
        /// <summary>
        /// A target behind w reopens the stream and resets w with e(); a target ahead of w is then
        /// stored, so the next vP continues after it.
        /// </summary>
        public override void vZ(int position)
        {
            lock (Qim.Q)
            {
                if (position < this.w)
                {
                    this.sheetReader.J();
                    this.sheetReader.G(this.g, this.p);
                    this.pendingCell = null;
                    this.currentCells = new Qid.CellInfo[this.I];
                    this.e();
                }
                if (position > this.w)
                {
                    this.w = position;
                }
            }
        }
        private static Qim.od GetCellType(string type)
        {
            if (Wo.sE(type))
            {
                return Qim.od.String;
            }
            if (type.Equals("date"))
            {
                return Qim.od.Date;
            }
            if (type.Equals("n"))
            {
                return Qim.od.Number;
            }
            if (type.Equals("b"))
            {
                return Qim.od.Boolean;
            }
            if (type.Equals("e"))
            {
                return Qim.od.Error;
            }
            return Qim.od.String;
        }
        public void vm(int code, string message)
        {
            if (!Wo.sE(this.logFile))
            {
                Bf log = Bf.W(this.logFile);
                int level = 1;
                string format = "Error: {0}";
                string[] args = new string[1];
                args[0] = message;
                log.V(level, format, args);
            }
        }
    }
}
