/*
 * Keeps an indexed list of strings and a map from string to index, filled by U or by parsing si
 * elements through the Qae callbacks, and writes the list as sst XML. While parsing, the text of
 * each t element inside an si is concatenated, skipping text inside rPh, and stored when the si
 * closes.
 */
using System;

namespace rxo150M
{
    internal sealed class Qad : Qae
    {
        public Qad()
        {
            this.strings = new QBz();
            this.indexByString = new QLi<string, int>();
        }

        public string V(int index)
        {
            return (string)this.strings.U(index);
        }

        /// <summary>
        /// Returns the existing index for a known string, or appends it and returns the new index,
        /// e.g. U("a"), U("b"), U("a") give 0, 1, 0. lookupCount counts every call, hits included.
        /// </summary>
        public int U(string value)
        {
            this.lookupCount++;
            int result;
            if (this.indexByString.D(value) == true)
            {
                result = this.indexByString.M(value);
            }
            else
            {
                int index = this.strings.V();
                this.indexByString.D(value, index);
                this.strings.Add(value);
                result = index;
            }
            return result;
        }

        /// <summary>
        /// Appends the Qaf.fV result without checking for duplicates, so a repeated string gets
        /// another index, and indexes follow the order in which si elements close.
        /// </summary>
        public void e(string text)
        {
            string value = Qaf.fV(text);
            int count = this.strings.V();
            this.strings.Add(value);
            this.indexByString.D(value, count);
        }

        public string A()
        {
            ier builder = new ier();
            builder.Lu("<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"");
            // uniqueCount is the number of stored strings, and each one is escaped through Qaf.ff
            // before it is placed inside t.
            builder.Lu(Qaf.Q(" uniqueCount=\"{0}\">", new object[]
            {
                this.strings.V()
            }));
            for (int i = 0; i < this.strings.V(); i++)
            {
                builder.Lu("<si><t>");
                builder.Lu(Qaf.ff((string)this.strings.U(i)));
                builder.Lu("</t></si>");
            }
            builder.Lu("");
            return builder.O();
        }

        public void U()
        {
            this.strings.Clear();
            this.indexByString.x();
            this.lookupCount = 0;
            this.currentText = "";
        }

        protected internal override void c(string A_0, string A_1, string A_2, bool A_3)
        {
            if (A_1.Equals("rPh"))
            {
                this.inPhonetic = 1;
            }
        }

        protected internal override void I(string A_0, string A_1, string A_2, bool A_3)
        {
            if (A_1.Equals("si"))
            {
                this.e(this.currentText);
                this.currentText = "";
            }
            else
            {
                if (A_1.Equals("rPh"))
                {
                    this.inPhonetic = 0;
                }
                else
                {
                    if (A_1.Equals("t") && this.inPhonetic != 1)
                    {
                        this.currentText += this.n();
                    }
                }
            }
        }

        private QBz strings = null;

        private QLi<string, int> indexByString;

        private int lookupCount = 0;

        private string currentText = "";

        private int inPhonetic = 0;
    }
}
