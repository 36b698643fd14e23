using SharePointConnector;

namespace SharePointActions
{
    /// <summary>
    /// A row of named values (a name can hold several values, by index) that can also carry
    /// further rows, as a client's result set does.
    /// </summary>
    internal interface IDataTable
    {
        string GetValue(string name);

        string GetValue(string name, int index);

        int GetValueCount(string name);

        void Put(string name, string value);

        void AddValue(string name, string value, int index);

        string[] GetColumnNames();

        string[] GetColumnNames(string pattern);

        void SetHasNext(bool hasNext);

        bool IsEmpty();

        void SetRow(PropertyDictionary row);

        void SetColumns(string columns);

        int GetRowCount();

        IDataTable GetRow(int index);
    }
}
