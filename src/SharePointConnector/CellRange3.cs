/*
 * Holds an inclusive rectangle of cell rows and columns, where -1 in every bound means unset, and
 * parses one from a reference such as "A1" or "A1:C5". Parse passes each side of the colon to
 * ExcelHelper.ParseCellReference. It unpacks the long result as the column in the low 32 bits and
 * the row in the high 32 bits, then orders the bounds so First is not after Last.
 */
using System;

namespace SharePointConnector
{
  internal class CellRange3
  {
    /// <summary>
    /// Every bound starts at -1, so a default instance is what IsEmpty reports as empty.
    /// </summary>
    public int FirstRow = -1;

    public int FirstColumn = -1;

    public int LastColumn = -1;

    public int LastRow = -1;

    public static CellRange3 Empty = new CellRange3();

    public CellRange3()
    {
    }

    public CellRange3(int firstRow, int firstColumn, int lastRow, int lastColumn)
    {
      this.FirstRow = firstRow;
      this.FirstColumn = firstColumn;
      this.LastColumn = lastColumn;
      this.LastRow = lastRow;
    }

    private static int FindColon(String text)
    {
      // Only the first colon counts; any later colon stays in the second half.
      for (int length = text.Length, index = 0; index < length; index++)
      {
        if (text[index] == ':')
        {
          return index;
        }
      }

      return -1;
    }

    public static CellRange3 Parse(String text)
    {
      var range = new CellRange3();
      int colon = -1;
      long reference;

      if ((colon = FindColon(text)) != -1)
      {
        var first = StringHelper.Substring(text, 0, colon);
        var second = StringHelper.Substring(text, colon + 1);
        reference = ExcelHelper.ParseCellReference(first);
        var firstColumn = (int)reference;
        int firstRow = (int)((reference >> 32) & 0xFFFF_FFFF);

        reference = ExcelHelper.ParseCellReference(second);
        var lastColumn = (int)reference;
        var lastRow = (int)((reference >> 32) & 0xFFFF_FFFF);

        // Swap only when the end row parsed to 0 or more and lies above the start: rows 7 and 3
        // give FirstRow 3 and LastRow 7, while a negative end row is kept as it is.
        if (lastRow >= 0 && lastRow < firstRow)
        {
          range.FirstRow = lastRow;
          range.LastRow = firstRow;
        }
        else
        {
          range.FirstRow = firstRow;
          range.LastRow = lastRow;
        }

        if (lastColumn >= 0 && lastColumn < firstColumn)
        {
          range.FirstColumn = lastColumn;
          range.LastColumn = firstColumn;
        }
        else
        {
          range.FirstColumn = firstColumn;
          range.LastColumn = lastColumn;
        }
      }
      else
      {
        reference = ExcelHelper.ParseCellReference(text);
        range.FirstColumn = range.LastColumn = (int)reference;
        range.FirstRow = range.LastRow = (int)((reference >> 32) & 0xFFFF_FFFF);
      }

      return range;
    }

    public bool IsEmpty()
    {
      return this.FirstRow == -1 && this.LastRow == -1 && this.FirstColumn == -1 && this.LastColumn == -1;
    }

    public CellRange3 Clone()
    {
      return new CellRange3(this.FirstRow, this.FirstColumn, this.LastRow, this.LastColumn);
    }

    public bool Contains(int row, int column)
    {
      return row >= this.FirstRow && row <= this.LastRow && column >= this.FirstColumn && column <= this.LastColumn;
    }
  }
}
