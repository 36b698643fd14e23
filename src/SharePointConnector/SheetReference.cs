/*
 * Parses reference text, such as a defined name's target, into a sheet name and range bounds. It
 * returns null when the text has no '#' or '!', or when any part fails to parse.
 */
namespace SharePointConnector
{
    using System;

    internal sealed class SheetReference
    {
        public readonly string SheetName;
        public readonly RangeBounds Bounds;
        public readonly bool IsResolved;
        private SheetReference(string sheetName, RangeBounds bounds)
        {
            this.SheetName = sheetName;
            this.Bounds = bounds;
            this.IsResolved = true;
        }
        private static bool HasSheetSeparator(string text)
        {
            return text != null && (text.IndexOf("#") != -1 || text.IndexOf("!") != -1);
        }
        /// <summary>
        /// The sheet name is the text before the first '#', or before the first '!' when there is
        /// no '#', with its quotes removed. The range after it is split on ':', and a single part
        /// serves as both start and end. The end may be "**" for no end, "*N" for row N with no end
        /// column, or "X*" for column X with no end row; each open side is stored as -1.
        /// </summary>
        public static SheetReference Parse(string text)
        {
            if (!SheetReference.HasSheetSeparator(text))
            {
                return null;
            }
            try
            {
                int separator = text.IndexOf("#");
                if (separator == -1)
                {
                    separator = text.IndexOf("!");
                }
                string sheetName = SheetUtils.UnquoteSheetName(StringHelper.Substring(text, 0, separator));
                string[] parts = AttributeMatcher.Split(StringHelper.Substring(text, separator + 1), ":");
                int[] start = new int[2];
                int startPart = 0;
                int endPart = 1;
                // ParseCellRef returns the row first and the column second, which is why these
                // slot numbers are used.
                int rowSlot = 0;
                int columnSlot = 1;
                start = SheetUtils.ParseCellRef(parts[startPart]);
                if (parts.Length == 1)
                {
                    endPart = 0;
                }
                int[] end = new int[2];
                if (parts[endPart].Equals("**"))
                {
                    end[rowSlot] = -1;
                    end[columnSlot] = -1;
                }
                else if (parts[endPart].StartsWith("*"))
                {
                    end[columnSlot] = -1;
                    string rowText = parts[endPart].Substring(1);
                    end[rowSlot] = int.Parse(rowText);
                }
                else if (parts[endPart].EndsWith("*"))
                {
                    string columnText = parts[endPart].Substring(0, parts[endPart].Length - 1);
                    end[columnSlot] = SheetUtils.ColumnIndexOf(columnText);
                    end[rowSlot] = -1;
                }
                else
                {
                    end = SheetUtils.ParseCellRef(parts[endPart]);
                }
                // Example: "Data!B3:D*" gives sheet Data, columns 2 to 4, start row 3 and end row
                // -1.
                return new SheetReference(sheetName, new RangeBounds(start[columnSlot], end[columnSlot], start[rowSlot], end[rowSlot]));
            }
            catch (Exception)
            {
            }
            // Reached when any step above throws, for example on an invalid sheet name, a bad cell
            // ref or a failing int.Parse.
            return null;
        }
    }
}
