using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// Enumerator over a snapshot of a SqlCollection, so elements may be replaced while iterating.
	/// </summary>
	public class SqlCollectionEnum<T> : IEnumerator<T>{
		private readonly T[] _items;
		private int _index = -1;

		public SqlCollectionEnum(IList<T> items){
			_items = new T[items.Count];
			items.CopyTo(_items, 0);
		}

		public T Current{
			get { return _items[_index]; }
		}

		object IEnumerator.Current{
			get { return Current; }
		}

		public bool MoveNext(){
			if (_index + 1 >= _items.Length) {
				_index = _items.Length;
				return false;
			}
			_index++;
			return true;
		}

		public void Reset(){
			_index = -1;
		}

		public void Dispose(){
		}
	}
}
