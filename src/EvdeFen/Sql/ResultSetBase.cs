using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// Base of result sets that wrap another one: every member passes to the inner result set,
	/// so a subclass overrides only what it changes. h is the connection the rows are read for.
	/// </summary>
	public abstract class ResultSetBase : IResultSet, IPageResult{
		protected IResultSet _innerRS;
		protected IDataConnection h;
		private readonly List<INextPageWatcher> _watchers = new List<INextPageWatcher>();
		private int _row = -1;

		protected ResultSetBase(IResultSet inner) : this(null, inner){
		}

		protected ResultSetBase(IDataConnection context, IResultSet inner){
			h = context;
			_innerRS = inner;
		}

		/// <summary>
		/// Puts the cursor before the first row, once the subclass has its metadata.
		/// </summary>
		protected void y(){
			_row = -1;
		}

		public virtual bool Next(){
			if (_innerRS.Next()) {
				_row++;
				return true;
			}
			return false;
		}

		public virtual bool Previous(){
			if (_innerRS.Previous()) {
				_row--;
				return true;
			}
			return false;
		}

		public virtual bool Absolute(int row){
			if (_innerRS.Absolute(row)) {
				_row = row;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The zero-based current row, -1 before the first.
		/// </summary>
		public virtual int GetRow(){
			ResultSetBase inner = _innerRS as ResultSetBase;
			return inner != null ? inner.GetRow() : _row;
		}

		/// <summary>
		/// The number of rows, or -1 when the inner result set cannot tell.
		/// </summary>
		public virtual int RowCount(){
			ResultSetBase inner = _innerRS as ResultSetBase;
			return inner != null ? inner.RowCount() : -1;
		}

		public virtual void Close(){
			if (_innerRS != null) {
				_innerRS.Close();
			}
		}

		public virtual ColumnInfo[] GetMetadata(){
			return _innerRS.GetMetadata();
		}

		public virtual object GetValue(int colIndex){
			return _innerRS.GetValue(colIndex);
		}

		public virtual object GetValue(int colIndex, int dataType){
			return _innerRS.GetValue(colIndex, dataType);
		}

		public virtual int GetColumnCount(){
			return GetMetadata().Length;
		}

		public virtual int GetRowsAffected(){
			return _innerRS == null ? -1 : _innerRS.GetRowsAffected();
		}

		public virtual void AddNextPageWatcher(INextPageWatcher watcher){
			if (_innerRS != null) {
				_innerRS.AddNextPageWatcher(watcher);
			} else if (watcher != null && !_watchers.Contains(watcher)) {
				_watchers.Add(watcher);
			}
		}

		public virtual bool SetIndexWithinPage(int idx){
			IPageResult inner = _innerRS as IPageResult;
			return inner != null ? inner.SetIndexWithinPage(idx) : Absolute(idx);
		}

		public virtual int GetRowsInPage(){
			IPageResult inner = _innerRS as IPageResult;
			return inner != null ? inner.GetRowsInPage() : RowCount();
		}

		public virtual void SetCacheSize(int size){
			IPageResult inner = _innerRS as IPageResult;
			if (inner != null) {
				inner.SetCacheSize(size);
			}
		}

		public virtual int GetCacheSize(){
			IPageResult inner = _innerRS as IPageResult;
			return inner != null ? inner.GetCacheSize() : 0;
		}

		public virtual bool MoveToFirstPage(){
			IPageResult inner = _innerRS as IPageResult;
			return inner != null ? inner.MoveToFirstPage() : Absolute(-1);
		}

		public virtual bool NextPage(){
			IPageResult inner = _innerRS as IPageResult;
			return inner != null && inner.NextPage();
		}

		public virtual bool IsPagingSupport(){
			IPageResult inner = _innerRS as IPageResult;
			return inner != null && inner.IsPagingSupport();
		}

		/// <summary>
		/// Tells the watchers added here that the last page has been read.
		/// </summary>
		protected void NotifyPageEnd(PageInfo nextPage){
			foreach (INextPageWatcher watcher in _watchers) {
				watcher.OnPageEnd(nextPage);
			}
		}
	}
}
