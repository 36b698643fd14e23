/*
 * Holds up to a fixed number of rows of string cells in one flat array, row after row, and serves
 * as a page of the aJP pool. Rows are added with Ev and then filled column by column with js,
 * which writes into the last added row. EU hands the page back to its owner for reuse.
 */
using System;

namespace rxo220k;

internal sealed class aJo : WzD, WzB
{
    private WzH owner;
    private string[] cells;
    private int rowCount;
    private int rowCapacity;
    private string[] columnNames;
    public aJo(WzH pool, string[] columns, int capacity)
    {
        owner = pool;
        columnNames = columns;
        rowCapacity = capacity;
        // columnNames must be set above because En reads its length; 3 columns and 250 rows
        // allocate 750 cells.
        cells = new string[capacity * En()];
    }
    public void Ev()
    {
        if (rowCount >= rowCapacity)
        {
            throw WPy.d("QueryPageBuffer", "Too many rows added to the page.", Array.Empty<object>());
        }
        rowCount++;
    }
    public void js(int column, string value)
    {
        if (column < 0 || column >= En())
        {
            throw WPy.d("QueryPageBuffer", "Invalid column index", Array.Empty<object>());
        }
        if (rowCount <= 0)
        {
            throw WPy.d("QueryPageBuffer", "Invalid row.", Array.Empty<object>());
        }
        int row = rowCount - 1;
        // Row-major index: with 3 columns, row 2 column 1 is cell 7.
        cells[row * En() + column] = value;
    }
    public bool ED()
    {
        // With zero capacity the page is full from the start, and Ev throws on the first row.
        return rowCount == rowCapacity;
    }
    public void EE()
    {
        rowCount = 0;
        Array.Clear(cells, 0, cells.Length);
    }
    public string[] Ek()
    {
        return columnNames;
    }
    public int En()
    {
        return columnNames.Length;
    }
    public int EF()
    {
        return rowCount;
    }
    public string jL(int row, int column)
    {
        if (row < 0 || row >= rowCount)
        {
            throw WPy.d("QueryPageBuffer", "Invalid row index", Array.Empty<object>());
        }
        if (column < 0 || column >= En())
        {
            throw WPy.d("QueryPageBuffer", "Invalid column index", Array.Empty<object>());
        }
        return cells[row * En() + column];
    }
    public void EU()
    {
        owner.EI(this);
    }
}
