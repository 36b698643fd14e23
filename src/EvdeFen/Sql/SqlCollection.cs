using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// An ordered list of syntax-tree elements, with the Java-style Size/Get/Set/Add members the
	/// callers use. GetEnumerator returns a SqlCollectionEnum, so foreach works on it too.
	/// </summary>
	public class SqlCollection<T> : IEnumerable<T>{
		private readonly List<T> _items;

		public SqlCollection(){
			_items = new List<T>();
		}

		public SqlCollection(int capacity){
			_items = new List<T>(capacity < 0 ? 0 : capacity);
		}

		public SqlCollection(IEnumerable<T> items){
			_items = items == null ? new List<T>() : new List<T>(items);
		}

		public int Count{
			get { return _items.Count; }
		}

		public int Size(){
			return _items.Count;
		}

		public T Get(int index){
			return _items[index];
		}

		public void Set(int index, T item){
			_items[index] = item;
		}

		public void Add(T item){
			_items.Add(item);
		}

		public void RemoveAt(int index){
			_items.RemoveAt(index);
		}

		public void Clear(){
			_items.Clear();
		}

		public bool Contains(T item){
			return _items.Contains(item);
		}

		public int IndexOf(T item){
			return _items.IndexOf(item);
		}

		public T[] ToArray(){
			return _items.ToArray();
		}

		/// <summary>
		/// The elements in an array of the given element type (T or a type derived from it).
		/// </summary>
		public T[] ToArray(Type elementType){
			Array result = Array.CreateInstance(elementType, _items.Count);
			for (int i = 0; i < _items.Count; i++) {
				result.SetValue(_items[i], i);
			}
			return (T[])result;
		}

		public SqlCollectionEnum<T> GetEnumerator(){
			return new SqlCollectionEnum<T>(_items);
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator(){
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator(){
			return GetEnumerator();
		}
	}
}
