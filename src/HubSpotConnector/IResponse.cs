using System.Collections;

namespace HubSpotConnector
{
    /// <summary>
    /// A row of named values: a request's settings, a response item or an output row. A name may
    /// hold several values, read and written by index.
    /// </summary>
    internal interface IResponse
    {
        /// <summary>The (first) value of the name, null when absent.</summary>
        string GetValue(string name);

        /// <summary>Sets the name to one value.</summary>
        void SetValue(string name, string value);

        /// <summary>Appends a value to the name.</summary>
        void AddValue(string name, string value);

        /// <summary>Sets the value of the name at the index.</summary>
        void SetIndexedValue(string name, string value, int index);

        /// <summary>The value of the name at the index.</summary>
        string GetIndexedValue(string name, int index);

        /// <summary>How many values the name holds.</summary>
        int GetValueCount(string name);

        void ClearValue(string name);

        /// <summary>The name to position table.</summary>
        FormParameters GetNames();

        void SetValues(ArrayList values);

        /// <summary>The values by position.</summary>
        ValueList GetValues();

        void SetNames(Hashtable names);

        /// <summary>True when the row holds any name.</summary>
        bool HasNames();

        /// <summary>Marks the row as holding output.</summary>
        void SetMarked(bool value);

        string GetId();

        string GetMessage();

        void SetId(string id);

        void SetMessage(string message);

        void SetSuccess(bool success);

        void Clear(string name);
    }
}
