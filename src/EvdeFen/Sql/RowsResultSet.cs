using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// A result set over rows held in memory: the metadata and one object[] per row. It can move
	/// both ways. GetValue(i, dataType) converts the value to the DataType code asked for.
	/// </summary>
	public class RowsResultSet : ResultSetBase{
		private readonly ColumnInfo[] _metadata;
		private readonly IList<object[]> _rows;
		private readonly int _rowsAffected;
		private int _index = -1;

		public RowsResultSet(ColumnInfo[] metadata, IList<object[]> rows) : this(metadata, rows, -1){
		}

		public RowsResultSet(ColumnInfo[] metadata, IList<object[]> rows, int rowsAffected) : base(null){
			_metadata = metadata ?? new ColumnInfo[0];
			_rows = rows ?? new List<object[]>();
			_rowsAffected = rowsAffected;
		}

		/// <summary>
		/// Reads every row of source into memory; the source is closed.
		/// </summary>
		public static RowsResultSet ReadAll(IResultSet source){
			ColumnInfo[] metadata = source.GetMetadata();
			List<object[]> rows = new List<object[]>();
			while (source.Next()) {
				object[] row = new object[metadata.Length];
				for (int i = 0; i < row.Length; i++) {
					row[i] = source.GetValue(i);
				}
				rows.Add(row);
			}
			int affected = source.GetRowsAffected();
			source.Close();
			return new RowsResultSet(metadata, rows, affected);
		}

		internal IList<object[]> Rows(){
			return _rows;
		}

		public override bool Next(){
			if (_index + 1 < _rows.Count) {
				_index++;
				return true;
			}
			_index = _rows.Count;
			return false;
		}

		public override bool Previous(){
			if (_index > 0) {
				_index--;
				return true;
			}
			_index = -1;
			return false;
		}

		/// <summary>
		/// Moves to the zero-based row; -1 goes before the first row.
		/// </summary>
		public override bool Absolute(int row){
			if (row < -1 || row >= _rows.Count) {
				return false;
			}
			_index = row;
			return row >= 0;
		}

		public override int GetRow(){ return _index; }
		public override int RowCount(){ return _rows.Count; }
		public override void Close(){ }
		public override ColumnInfo[] GetMetadata(){ return _metadata; }
		public override int GetColumnCount(){ return _metadata.Length; }
		public override int GetRowsAffected(){ return _rowsAffected; }
		public override int GetRowsInPage(){ return _rows.Count; }
		public override bool SetIndexWithinPage(int idx){ return Absolute(idx); }
		public override bool MoveToFirstPage(){ _index = -1; return true; }
		public override bool NextPage(){ return false; }
		public override bool IsPagingSupport(){ return false; }
		public override void SetCacheSize(int size){ }
		public override int GetCacheSize(){ return _rows.Count; }

		public override void AddNextPageWatcher(INextPageWatcher watcher){
		}

		public override object GetValue(int colIndex){
			if (_index < 0 || _index >= _rows.Count) {
				throw new InvalidOperationException("The result set is not on a row.");
			}
			object[] row = _rows[_index];
			return colIndex < row.Length ? row[colIndex] : null;
		}

		public override object GetValue(int colIndex, int dataType){
			return SqlValueComparer.ConvertTo(GetValue(colIndex), dataType);
		}
	}
}
