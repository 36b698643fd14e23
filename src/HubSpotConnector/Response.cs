using System.Collections;

namespace HubSpotConnector
{
    /// <summary>
    /// A row of named values kept as a name-to-position table and a list of values.
    /// </summary>
    internal class Response : IResponse
    {
        private FormParameters names = new FormParameters();
        private ValueList values = new ValueList();

        internal bool Marked { get; private set; }

        public string GetValue(string name) => GetIndexedValue(name, 0);

        /// <summary>Sets the (first) value of the name; a name ending in "#" adds one more value to the name without it.</summary>
        public void SetValue(string name, string value)
        {
            // A trailing "#" appends: setting "tag#" twice gives "tag" two values.
            if (name.EndsWith("#"))
            {
                AddValue(name.Substring(0, name.Length - 1), value);
                return;
            }
            object index = names.Get(name);
            if (index == null)
            {
                // New names take the next position. Positions are never reused, and ClearValue
                // empties a slot but keeps its name.
                names.Set(name, values.Count);
                values.Add(value);
            }
            else
            {
                values.D((int)index, value);
            }
        }

        public void AddValue(string name, string value) => SetIndexedValue(name, value, GetValueCount(name));

        public void SetIndexedValue(string name, string value, int index)
        {
            // Index 0 on a name with at most one value stays a plain string, with no list made.
            if (index == 0 && GetValueCount(name) <= 1)
            {
                SetValue(name, value);
                return;
            }
            // An unknown name first gets an empty slot so that it has a position.
            if (names.Get(name) == null) SetValue(name, null);
            int position = (int)names.Get(name);
            ValueList slot = values.a(position) as ValueList;
            if (slot == null)
            {
                slot = new ValueList();
                // The existing single value becomes item 0 of the list. AddValue("a","x") then
                // AddValue("a","y") gives ["x","y"].
                slot.Add(values.a(position));
                values.D(position, slot);
            }
            slot.D(index, value);
        }

        public string GetIndexedValue(string name, int index)
        {
            object position = names.Get(name);
            if (position == null) return null;
            object value = values.a((int)position);
            ValueList slot = value as ValueList;
            if (slot != null) return (string)slot.a(index);
            return index == 0 ? (string)value : null;
        }

        public int GetValueCount(string name)
        {
            object position = names.Get(name);
            if (position == null) return 0;
            object value = values.a((int)position);
            ValueList slot = value as ValueList;
            // A slot holding null counts as no value.
            return slot != null ? slot.Count : (value == null ? 0 : 1);
        }

        public void ClearValue(string name)
        {
            object position = names.Get(name);
            if (position != null) values.D((int)position, null);
        }

        public FormParameters GetNames() => names;

        public void SetValues(ArrayList list)
        {
            // A ValueList is taken as the same object, so later changes are shared with the
            // caller. Any other list has its items copied into a new one.
            values = list as ValueList ?? new ValueList();
            if (!(list is ValueList)) values.AddRange(list);
        }

        public ValueList GetValues() => values;

        public void SetNames(Hashtable table)
        {
            // Likewise, a FormParameters is taken as is, and any other table has its entries
            // copied.
            names = table as FormParameters;
            if (names == null)
            {
                names = new FormParameters();
                foreach (DictionaryEntry entry in table) names.Set(entry.Key, entry.Value);
            }
        }

        public bool HasNames() => names.Count > 0;

        public void SetMarked(bool value) => Marked = value;

        public string GetId() => GetValue("id");

        public string GetMessage() => GetValue("message");

        public void SetId(string id) => SetValue("Id", id);

        public void SetMessage(string message) => SetValue("Message", message);

        public void SetSuccess(bool success) => SetValue("Success", StringUtil.BoolToString(success));

        /// <summary>Empties the named value, or all values for "*".</summary>
        public void Clear(string name)
        {
            if (name != "*")
            {
                ClearValue(name);
                return;
            }
            // "*" starts both tables anew, so positions begin again from zero.
            names = new FormParameters();
            values = new ValueList();
        }
    }
}
