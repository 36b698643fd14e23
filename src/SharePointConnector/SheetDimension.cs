/*
 * Holds the column range, row and offset of a sheet's used area as four read-only integers.
 */
namespace SharePointConnector {
    internal sealed class SheetDimension {
        /*构造函数*/static SheetDimension() {
            // The fallback area covers columns 1 through 255, starting at row 1 with offset 0.
            Default = new SheetDimension(1, 255, 1, 0);
        }
        
        public readonly int minColumn;
        public readonly int maxColumn;
        public readonly int rowIndex;
        public readonly int offset;
        public static readonly SheetDimension Default;
        
        /*构造函数*/public SheetDimension(int /*参数*/ firstColumn, int /*参数*/ lastColumn, int /*参数*/ row, int /*参数*/ shift) {
            minColumn = firstColumn;
            maxColumn = lastColumn;
            this.rowIndex = row;
            offset = shift;
        }
    }
}
