using System.Collections;

namespace HubSpotConnector
{
    /// <summary>
    /// The values of a row, by position; a slot holding a ValueList has several values.
    /// </summary>
    public class ValueList : ArrayList
    {
        public ValueList()
        {
        }

        public ValueList(int capacity) : base(capacity)
        {
        }

        /// <summary>The value at the index, null past the end.</summary>
        public object a(int index) => index >= 0 && index < Count ? this[index] : null;

        /// <summary>Sets the value at the index, growing the list to reach it.</summary>
        public void D(int index, object value)
        {
            H(index + 1);
            this[index] = value;
        }

        public void e(object value, int index) => D(index, value);

        /// <summary>The value at the index as text (null when there is none).</summary>
        public string e(int index) => a(index)?.ToString();

        /// <summary>Grows the list with nulls to the given size.</summary>
        public void H(int size)
        {
            while (Count < size) Add(null);
        }

        public int U() => Count;
    }
}
