using EvdeFen.Sql;

namespace SharePointConnector
{
    /// <summary>
    /// The columns of a table, in order.
    /// </summary>
    internal class ColumnInfoList : ItemList<ColumnInfo>
    {
        public ColumnInfoList()
        {
        }

        public ColumnInfoList(ColumnInfo[] columns)
        {
            if (columns != null) AddAll(columns);
        }

        public static implicit operator ColumnInfoList(ColumnInfo[] columns)
        {
            return new ColumnInfoList(columns);
        }

        public ColumnInfo GetItem(int index)
        {
            return Get(index);
        }
    }
}
