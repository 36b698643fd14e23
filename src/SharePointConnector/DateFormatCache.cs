namespace SharePointConnector {
    /// <summary>
    /// Holds the default input date formats and the formats that have matched before.
    /// </summary>
    internal sealed class DateFormatCache {

        /**
         * Default input formats.
         */
        private string[] defaultFormats;

        /**
         * Local list of additional datetime formats.
         */
        private FormatNode head;

        /**
         * Constructs a DateFormatCache object.
         */
        public DateFormatCache()
        {
        }

        public FormatNode GetHead()
        {
            return this.head;
        }

        /**
         * Returns an array with all of the supported input datetime formats.
         * @return
         */
        public string[] GetFormats()
        {
            // The list is built lazily with double-checked locking, so all callers share one array
            // after the first call.
            if (this.defaultFormats != null)
            {
                return this.defaultFormats;
            }
            lock (this)
            {
                if (this.defaultFormats != null)
                {
                    return this.defaultFormats;
                }
                // The patterns use .NET custom date format syntax, where "z" is an hour offset and
                // "ddd" is the abbreviated day name.
                this.defaultFormats = new string[] { "yyyy-MM-dd", "yyyyMMdd", "MM/dd/yy", "MM/dd/yyyy", "MMM dd, yyyy", "MMM dd yyyy", "yyyy-MM-dd z", "yyyy/MM/dd", "yyyy/MM/dd z", "MM-dd-yy", "MM-dd-yyyy", "d-MMM-yy", "ddd, dd MMM yyyy", "ddd, dd MMM yy", "ddd, d MMM yyyy", "ddd, d MMM yy", "ddd dd MMM yyyy", "ddd, dd MMM yy", "ddd, dd MMM yyyy", "dd MMM yy", "dd MMM yyyy", "ddd MMM d", "dd.MM.yyyy" };
            }
            return this.defaultFormats;
        }

        /**
         * Add a datetime format to the front of the local list of formats, in such a way that this
         * local format does not affect other DateFormatCache instances.
         * @param format
         */
        public void AddFormat(string format)
        {
            // The new node always becomes the head, so the most recently matched format is tried
            // first; a format can be added more than once.
            lock (this)
            {
                if (this.head == null)
                {
                    System.Threading.Interlocked.Exchange<FormatNode>(ref this.head, new FormatNode(format, null));
                    return;
                }
                System.Threading.Interlocked.Exchange<FormatNode>(ref this.head, new FormatNode(format, this.head));
            }
        }

        /**
         * A node in the linked list of additional formats.
         */
        public sealed class FormatNode
        {
            /// <summary>
            /// Nodes are immutable, so a reader walking the list from an earlier head sees a
            /// consistent chain while new formats are added.
            /// </summary>
            public readonly FormatNode Next;
            public readonly string Format;
            public FormatNode(string format, FormatNode next)
            {
                this.Format = format;
                this.Next = next;
            }
        }
    }
}
