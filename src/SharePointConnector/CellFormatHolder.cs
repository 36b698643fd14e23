/*
 * Owns one CellFormat2, created with default parts when the holder is built.
 */
namespace SharePointConnector{
    internal class CellFormatHolder
    {
        public CellFormatHolder()
        {
            this.format = new CellFormat2();
        }
        private CellFormat2 format;
    }
}
