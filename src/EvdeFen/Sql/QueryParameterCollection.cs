using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// The parameters bound to a statement, by position; Find looks one up by name.
	/// </summary>
	public class QueryParameterCollection : IEnumerable<QueryParameter>{
		private readonly List<QueryParameter> _items;

		public QueryParameterCollection(){
			_items = new List<QueryParameter>();
		}

		public QueryParameterCollection(int capacity){
			_items = new List<QueryParameter>(capacity < 0 ? 0 : capacity);
		}

		public int Count{
			get { return _items.Count; }
		}

		public int Size(){
			return _items.Count;
		}

		public QueryParameter Get(int index){
			return _items[index];
		}

		public void Set(int index, QueryParameter parameter){
			_items[index] = parameter;
		}

		public void Add(QueryParameter parameter){
			_items.Add(parameter);
		}

		public void Clear(){
			_items.Clear();
		}

		/// <summary>
		/// Grows (with empty slots) or cuts the collection to size.
		/// </summary>
		public void SetSize(int size){
			while (_items.Count < size) {
				_items.Add(null);
			}
			if (_items.Count > size) {
				_items.RemoveRange(size, _items.Count - size);
			}
		}

		/// <summary>
		/// The parameter named name, ignoring case and a leading @ or : marker, or null.
		/// </summary>
		public QueryParameter Find(string name){
			string wanted = StripMarker(name);
			foreach (QueryParameter parameter in _items) {
				if (parameter != null && string.Equals(StripMarker(parameter.GetName()), wanted, StringComparison.OrdinalIgnoreCase)) {
					return parameter;
				}
			}
			return null;
		}

		public IEnumerator<QueryParameter> GetEnumerator(){
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator(){
			return GetEnumerator();
		}

		private static string StripMarker(string name){
			if (!string.IsNullOrEmpty(name) && (name[0] == '@' || name[0] == ':')) {
				return name.Substring(1);
			}
			return name;
		}
	}
}
