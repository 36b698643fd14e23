using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Runtime.Versioning;

namespace System.Data.CData.JSON
{
    /// <summary>
    /// Represents a collection of parameters associated with a <see cref="JSONCommand"/>.
    /// </summary>
    public class JSONParameterCollection 
        : App.Licensing.ParameterCollectionBase
    {
        /// <summary>
        /// The collection is keyed by ParameterName. Adding a second parameter with the same
        /// non-null name throws ArgumentException and leaves the collection unchanged.
        /// </summary>
        private sealed class ParametersByName : KeyedCollection<string, JSONParameter> {
        protected override string GetKeyForItem(JSONParameter item) {
            // The key is read when the item is inserted. Name lookups use that key, while
            // IndexOf(string) reads the current ParameterName.
            return item.ParameterName;
        }
        }

        private KeyedCollection<string, JSONParameter> _parameters = new ParametersByName();

        #region IList Members

        /// <summary>
        /// Gets the number of parameters in the collection.
        /// </summary>
        public override int Count
        {
            get { return _parameters.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether a System.Data.Common.DbParameterCollection
        /// has a fixed size.
        /// </summary>
        public override bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether a System.Data.Common.DbParameterCollection
        /// is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Adds a value to the end of the JSONParameterCollection.
        /// </summary>
        /// <param name="jsonParameter">The JSONParameter to be added to the list.</param>
        public override int Add(object jsonParameter)
        {
            // Anything that is not a JSONParameter fails here with InvalidCastException before the
            // collection is touched.
            JSONParameter p = (JSONParameter) jsonParameter;
            _parameters.Add(p);
            // The new item always goes at the end, so its index is Count - 1 after adding.
            return this.Count - 1;
        }

        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        public JSONParameter Add(string name)
        {
            // The null goes through the (string, object) constructor. The parameter starts with a
            // null value and no explicit DbType.
            JSONParameter p = new JSONParameter(name, null);
            Add(p);
            return p;
        }

        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        /// <param name="sourceColumn">The SourceColumn value of the JSONParameter.</param>
        public JSONParameter Add(string name, string sourceColumn)
        {
            // DbType.Object is given explicitly, so HasDbType is true here, unlike Add(name).
            JSONParameter p = new JSONParameter(name, DbType.Object, sourceColumn);
            Add(p);
            return p;
        }

        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        /// <param name="value">The Value of the JSONParameter.</param>
        public JSONParameter Add(string name, object value)
        {
            JSONParameter p = new JSONParameter(name, value);
            Add(p);
            return p;
        }

        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        /// <param name="value">The Value of the JSONParameter.</param>
        public JSONParameter AddWithValue(string name, object value)
        {
            // Same behaviour as Add(string, object). It is kept under the AddWithValue name that
            // ADO.NET callers commonly use.
            JSONParameter p = new JSONParameter(name, value);
            Add(p);
            return p;
        }
        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        /// <param name="dbType">One of the System.Data.DbType values.</param>
        public JSONParameter Add(string name, DbType dbType)
        {
            JSONParameter p = new JSONParameter(name, dbType);
            Add(p);
            return p;
        }

        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        /// <param name="dbType">One of the System.Data.DbType values.</param>
        /// <param name="size">The length of the parameter.</param>
        public JSONParameter Add(string name, DbType dbType, int size)
        {
            JSONParameter p = new JSONParameter(name, dbType, size);
            Add(p);
            return p;
        }

        /// <summary>
        /// Adds an instance of the System.Data.CData.JSON.JSONParameter
        /// object to the end of the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="name">The name of the JSONParameter.</param>
        /// <param name="dbType">One of the System.Data.DbType values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <param name="sourceColumn">The SourceColumn value of the JSONParameter.</param>
        public JSONParameter Add(string name, DbType dbType, int size, string sourceColumn)
        {
            JSONParameter p = new JSONParameter(name, dbType, size, sourceColumn);
            Add(p);
            return p;
        }


        /// <summary>
        /// Adds the specified System.Data.CData.JSON.JSONParameter object to the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        /// <param name="values">The System.Data.CData.JSON.JSONParameter object to add to the System.Data.CData.JSON.JSONParameterCollection.</param>
        public override void AddRange(Array values)
        {
            // Each element is cast as it is reached. If a later element is of the wrong type or
            // has a duplicate name, the earlier elements stay added.
            foreach (JSONParameter JSONParameter in values)
                _parameters.Add(JSONParameter);
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public override void Clear()
        {
            _parameters.Clear();
        }

        /// <summary>
        /// Determines whether the specified parameter name is in this collection. 
        /// </summary>
        /// <param name="value">The parameter name to check for.</param>
        public override bool Contains(string value)
        {
            // This is a keyed lookup on the name stored at insertion, not a scan.
            return _parameters.Contains(value);
        }
        
        /// <summary>
        /// Determines whether the specified JSONParameter is in this collection. 
        /// </summary>
        /// <param name="value">The JSONParameter to check for.</param>
        public override bool Contains(object value)
        {
            foreach (object parameter in _parameters)
            {
                // Compares references only. A different JSONParameter with equal fields is
                // reported as not contained.
                if (value == (object)parameter)
                    return true;
            }
            return false;
        }



        /// <summary>
        /// Copies the parameters of the collection to an array, starting at the specified index.
        /// </summary>
        /// <param name="array">The array to copy the parameters to.</param>
        /// <param name="index">The index in the array at which copying begins.</param>
        public override void CopyTo(Array array, int index)
        {
            // Copies the parameters in order into array positions starting at index. Writing past
            // the array's end raises the exception from Array.SetValue.
            for (int i = 0; (i < this.Count) && (i < (index + array.Length)); i++)
                array.SetValue(this[i], (i + index));
        }

        /// <summary>
        /// Returns an enumerator that iterates through the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        /// <summary>
        /// Returns a System.Data.CData.JSON.JSONParameter from the System.Data.CData.JSON.JSONParameterCollection
        /// with the specified parameter name.
        /// </summary>
        /// <param name="parameterName">The name of the System.Data.CData.JSON.JSONParameter to retrieve.</param>
        protected override DbParameter GetParameter(string parameterName)
        {
            return _parameters[parameterName];
        }

        /// <summary>
        /// Returns a System.Data.CData.JSON.JSONParameter from the System.Data.CData.JSON.JSONParameterCollection
        /// at a specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the System.Data.CData.JSON.JSONParameter to retrieve.</param>
        protected override DbParameter GetParameter(int index)
        {
            return _parameters[index];
        }

        /// <summary>
        /// Retrieves the index of the specified parameter name within the collection.
        /// </summary>
        /// <param name="parameterName">The parameter name of the System.Data.CData.JSON.JSONParameter to retrieve.</param>
        public override int IndexOf(string parameterName)
        {
            for (int i = 0; i < this.Count; i++)
                if ((parameterName != null) && parameterName.Equals(_parameters[i].ParameterName))
                    return i;
            return -1;
        }

        /// <summary>
        /// Retrieves the index of the specified System.Data.CData.JSON.JSONParameter object.
        /// </summary>
        /// <param name="value">The System.Data.CData.JSON.JSONParameter object to locate.</param>
        public override int IndexOf(object value)
        {
            // Finds the parameter by reference through List equality, since JSONParameter does not
            // override Equals here.
            return _parameters.IndexOf((JSONParameter)value);
        }
        
        /// <summary>
        /// Inserts a JSONParameter into the collection at the specified index.
        /// </summary>
        /// <param name="index">A 0-based index value that represents the location in the collection where the value will be inserted.</param>
        /// <param name="value">The JSONParameter to insert into the collection.</param>
        public override void Insert(int index, object value)
        {
            _parameters.Insert(index, (JSONParameter)value);
        }

        /// <summary>
        /// Removes the specified System.Data.CData.JSON.JSONParameter from the collection.
        /// </summary>
        /// <param name="value">The System.Data.CData.JSON.JSONParameter to remove from the collection.</param>
        public override void Remove(object value)
        {
            _parameters.Remove((JSONParameter)value);
        }

        /// <summary>
        /// Removes the System.Data.CData.JSON.JSONParameter from the collection at the specified parameter name.
        /// </summary>
        /// <param name="parameterName">The name of the System.Data.CData.JSON.JSONParameter object to remove.</param>
        public override void RemoveAt(string parameterName)
        {
            // An unknown name gives IndexOf -1, which makes RemoveAt throw
            // ArgumentOutOfRangeException.
            _parameters.RemoveAt(IndexOf(parameterName));
        }

        /// <summary>
        /// Removes the System.Data.CData.JSON.JSONParameter from the collection at a specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the System.Data.CData.JSON.JSONParameter object to remove.</param>
        public override void RemoveAt(int index)
        {
            _parameters.RemoveAt(index);
        }

        /// <summary>
        /// Assigns a JSONParameter to the JSONParameterCollection at the specified String name.
        /// </summary>
        /// <param name="parameterName">The name of the JSONParameter object to retrieve.</param>
        /// <param name="value">The JSONParameter object.</param>
        protected override void SetParameter(string parameterName, System.Data.Common.DbParameter value)
        {
            // An existing name is replaced at the same position. A new name is appended at the
            // end. For example, with Count 3 and no match, the value is inserted at index 3.
            int index = IndexOf(parameterName);
            if (index >= 0)
                _parameters.RemoveAt(index);
            else
                index = Count;
            // Insert casts value back to JSONParameter, so a DbParameter from another provider
            // throws here. This happens after the old entry has already been removed.
            Insert(index, value);
        }

        /// <summary>
        /// Assigns a JSONParameter to the JSONParameterCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the JSONParameter object to retrieve.</param>
        /// <param name="value">The System.Data.CData.JSON.JSONParameter object.</param>
        protected override void SetParameter(int index, System.Data.Common.DbParameter value)
        {
            // Replaces the entry by position. A name that clashes with another entry throws, and
            // the old entry stays.
            _parameters[index] = (JSONParameter) value;
        }

        /// <summary>
        /// Gets a value that indicates whether access to the System.Data.CData.JSON.JSONParameterCollection is synchronized.
        /// </summary>
        public override bool IsSynchronized
        {
            get { return false; }
        }
        
        /// <summary>
        /// Gets an System.Object that can be used to synchronize access to the System.Data.CData.JSON.JSONParameterCollection.
        /// </summary>
        public override object SyncRoot
        {
            // No sync object is offered. Callers that lock on SyncRoot would get null, so this
            // collection should not be shared across threads.
            get { return null; }
        }

        /// <summary>
        /// Gets or sets the JSONParameter with the specified name.
        /// </summary>
        public JSONParameter this[string name] {
            get { return (JSONParameter)GetParameter(name); }
            set { SetParameter(name, (System.Data.Common.DbParameter) value); }
        }

        /// <summary>
        /// Gets or sets the JSONParameter at the specified index.
        /// </summary>
        public JSONParameter this[int index] {
            get { return (JSONParameter)GetParameter(index); }
            set { SetParameter(index, (System.Data.Common.DbParameter) value); }
        }
        #endregion
    }
}
