/*
 * Looks up sheets in a Qxo collection by name or numeric id, and reads or writes cells on the
 * sheet with a given id, scanning the collection linearly on every call.
 */
namespace rxo150M
{
    internal sealed class QaS
    {
        public QaS(Qxo sheets)
        {
            this.sheets = sheets;
        }

        /// <summary>
        /// Returns the id of the first sheet whose J() matches name under QSU.D, or -1 when none
        /// does.
        /// </summary>
        public int V(string name)
        {
            for (int i = 0; i < this.sheets.C(); i++)
            {
                if (QSU.D(name, this.sheets.n(i).J()))
                {
                    return this.sheets.n(i).e();
                }
            }
            return -1;
        }

        public QaT U(int sheetId)
        {
            for (int i = 0; i < this.sheets.C(); i++)
            {
                if (this.sheets.n(i).e() == sheetId)
                {
                    return this.sheets.n(i);
                }
            }
            return null;
        }

        /// <summary>
        /// A non-null value whose kind from C is 1 is cast to string and given to Qaf.n; if that
        /// succeeds the parsed double is returned, otherwise the string. Values of other kinds come
        /// back unchanged, and an unknown id gives null.
        /// </summary>
        public object C(int sheetId, int row, int column)
        {
            for (int i = 0; i < this.sheets.C(); i++)
            {
                QaT sheet = this.sheets.n(i);
                if (sheet.e() == sheetId)
                {
                    object obj = sheet.l(row, column);
                    int kind = sheet.C(row, column);
                    if (obj != null && kind == 1)
                    {
                        double[] parsed = new double[1];
                        return (!Qaf.n((string)obj, parsed)) ? obj : parsed[0];
                    }
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// There is no early return, so every sheet carrying the id receives the write.
        /// </summary>
        public void Q(int sheetId, int row, int column, string value)
        {
            for (int i = 0; i < this.sheets.C(); i++)
            {
                QaT sheet = this.sheets.n(i);
                if (sheet.e() == sheetId)
                {
                    sheet.W(row, column, value);
                }
            }
        }

        public void r(int sheetId, int row, int column, int value)
        {
            for (int i = 0; i < this.sheets.C(); i++)
            {
                QaT sheet = this.sheets.n(i);
                if (sheet.e() == sheetId)
                {
                    sheet.D(row, column, value);
                }
            }
        }

        private Qxo sheets;
    }
}
