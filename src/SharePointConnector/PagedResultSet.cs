/*
 * Presents a series of pages as one result set. An inner BaseResultSet holds the current page, and
 * when it runs out Next asks the PageFetcher for another page and installs it with ReplaceSource.
 * rowOffset counts the rows of earlier pages, so GetRow and Absolute use overall indexes while the
 * inner set uses page-relative ones. With EnableCache, states from SaveState are kept in a
 * PageWindow, letting Absolute(-1) rewind to the first page and forward moves replay cached pages.
 * Watchers are notified before each fetch.
 */
using System;
using Sql = EvdeFen.Sql;
namespace SharePointConnector
{
  internal sealed class PagedResultSet : ResultSetBase
  {
    private PageFetcher fetcher;
    private ItemList<Sql.INextPageWatcher> watchers;
    /// <summary>
    /// Index of the current page, 0 for the first.
    /// </summary>
    private int pageIndex;
    /// <summary>
    /// Total row count of the pages before the current one.
    /// </summary>
    private int rowOffset;
    private PagedResultSet.PageWindow pageWindow;

    public PagedResultSet(DataContext context, PageFetcher fetcher, BaseResultSet inner)
      : base(context, (Sql.IResultSet) inner)
    {
      this.fetcher = fetcher;
      this.pageIndex = 0;
      this.rowOffset = 0;
      this.watchers = new ItemList<Sql.INextPageWatcher>();
    }

    /// <summary>
    /// A size of 0 or less leaves caching off. The state saved here becomes page 0, which
    /// MoveToFirstPage restores.
    /// </summary>
    public void EnableCache(int size)
    {
      if (size <= 0)
        return;
      ((BaseResultSet) this._innerRS).SetPreserveSource(true);
      this.pageWindow = new PagedResultSet.PageWindow(size);
      this.pageWindow.AddPage(((BaseResultSet) this._innerRS).SaveState());
    }

    public override bool Next()
    {
      if (this._innerRS.Next())
        return true;
      return this.FetchNextPage();
    }

    /// <summary>
    /// Index -1 rewinds through the cache when it holds pages, otherwise only while still on the
    /// first page. Other indexes become page-relative. One before the current page throws here, and
    /// one past it makes the inner set throw. Example: with rowOffset 100, index 105 moves the
    /// inner cursor to row 5.
    /// </summary>
    public override bool Absolute(int index)
    {
      if (index == -1)
      {
        if (this.pageWindow != null && this.pageWindow.GetPageCount() > 0)
          return this.MoveToFirstPage();
        if (this.pageIndex > 0)
          return false;
        this.rowOffset = 0;
        return this._innerRS.Absolute(-1);
      }
      if (index < this.rowOffset)
        throw new ConnectorException("QueryResultSet", ErrorFactory2.J("Index out of range: The index must be between {0} and {1}.", new Object[2]
        {
          (Object) this.rowOffset,
          (Object) (this.rowOffset + ((ResultSetBase) this._innerRS).RowCount() - 1)
        }));
      int pageRow = index - this.rowOffset;
      return this._innerRS.Absolute(pageRow);
    }

    public override void AddNextPageWatcher(Sql.INextPageWatcher watcher)
    {
      if (watcher == null || this.watchers.Contains(watcher))
        return;
      this.watchers.Add(watcher);
    }

    /// <summary>
    /// A failure in fetcher.jSz is logged and does not stop base.Close.
    /// </summary>
    public override void Close()
    {
      if (this.x)
        return;
      if (this.pageWindow != null)
        this.pageWindow.Reset();
      this.watchers.Clear();
      this.pageIndex = 0;
      this.rowOffset = 0;
      if (this.fetcher != null)
      {
        try
        {
          this.fetcher.jSz();
        }
        catch (Exception ex)
        {
          this.C.Log(1, (Sql.ILogModule) LogModules.K.T("Warning"), AttributeMatcher.fy(ex), Array.Empty<Object>());
        }
      }
      base.Close();
    }

    public override int GetColumnCount()
    {
      return this._innerRS.GetColumnCount();
    }

    public override Sql.ColumnInfo[] GetMetadata()
    {
      return this._innerRS.GetMetadata();
    }

    public override int GetRow()
    {
      return this.rowOffset + ((BaseResultSet) this._innerRS).GetRow();
    }

    /// <summary>
    /// Valid from -1 to the page's row count minus 1. Other values return false instead of
    /// throwing.
    /// </summary>
    public override bool SetIndexWithinPage(int index)
    {
      if (index < -1 || index >= this.GetRowsInPage())
        return false;
      this._innerRS.Absolute(index);
      return true;
    }

    public override int GetRowsInPage()
    {
      return ((BaseResultSet) this._innerRS).RowCount();
    }

    public override void SetCacheSize(int size)
    {
      if (this.pageWindow == null)
        return;
      this.pageWindow.SetWindowSize(size);
    }

    public override int GetCacheSize()
    {
      if (this.pageWindow != null)
        return this.pageWindow.GetWindowSize();
      return 0;
    }

    /// <summary>
    /// Works only while page 0 is still inside the window, meaning the oldest index is 0; otherwise
    /// it returns false and nothing moves. After the restore the inner cursor is at -1.
    /// </summary>
    public override bool MoveToFirstPage()
    {
      if (this.pageWindow == null || this.pageWindow.GetOldestIndex() != 0)
        return false;
      object state = this.pageWindow.GetPage(0);
      ((BaseResultSet) this._innerRS).RestoreState(state);
      this.pageIndex = 0;
      this.rowOffset = 0;
      return true;
    }

    public override bool NextPage()
    {
      return this.FetchNextPage();
    }

    public override bool IsPagingSupport()
    {
      return true;
    }

    public PageFetcher GetPageFetcher()
    {
      return this.fetcher;
    }

    /// <summary>
    /// A page already in the cache is restored and stepped onto. Otherwise a new source is
    /// requested, and an empty page recurses to the next one, so runs of empty pages are skipped.
    /// Only non-empty new pages are added to the cache. Example: pages of 50 and 30 rows give
    /// rowOffset 50 while on page 1.
    /// </summary>
    private bool FetchNextPage()
    {
      ++this.pageIndex;
      BaseResultSet current = (BaseResultSet) this._innerRS;
      object state;
      if (this.pageWindow != null && this.pageIndex < this.pageWindow.GetPageCount())
      {
        state = this.pageWindow.GetPage(this.pageIndex);
        this.rowOffset += current.RowCount();
        current.RestoreState(state);
        return this._innerRS.Next();
      }
      object source = this.RequestNextPage();
      if (source == null)
        return false;
      // The offset must be added before ReplaceSource, while RowCount still reports the old page.
      this.rowOffset += current.RowCount();
      current.ReplaceSource(source);
      if (!current.Next())
        return this.FetchNextPage();
      if (this.pageWindow != null)
        this.pageWindow.AddPage(((BaseResultSet) this._innerRS).SaveState());
      return true;
    }

    /// <summary>
    /// Returns null when there is no fetcher or jIl is false. Watchers are notified only when a
    /// fetch follows. A ResumablePageFetcher supplies the page through jSV instead of jIW. Errors
    /// are logged and rethrown.
    /// </summary>
    private object RequestNextPage()
    {
      if (this.fetcher == null)
        return (object) null;
      try
      {
        if (!this.fetcher.jIl())
          return (object) null;
        for (int index = 0; index < this.watchers.uI(); ++index)
          this.watchers.Ic(index).OnNextPage((Sql.IResultSet) this);
        if (this.fetcher is ResumablePageFetcher)
          return ((ResumablePageFetcher) this.fetcher).jSV();
        return this.fetcher.jIW();
      }
      catch (Exception ex)
      {
        if (this.C != null)
          this.C.Log(0, (Sql.ILogModule) LogModules.Dj, ex);
        throw new ConnectorException("", ExceptionHelper.L(ex), ex);
      }
    }
    /// <summary>
    /// Saved page states in fetch order. oldestIndex marks the first page still counted inside the
    /// window.
    /// </summary>
    internal sealed class PageWindow
    {
      private ItemList<object> pages;
      private int windowSize;
      private int oldestIndex;

      public PageWindow(int size)
      {
        this.windowSize = size;
        this.pages = new ItemList<object>();
        this.oldestIndex = 0;
      }

      public int GetOldestIndex()
      {
        return this.oldestIndex;
      }

      public void SetWindowSize(int size)
      {
        this.windowSize = size;
        this.Trim();
      }

      public int GetWindowSize()
      {
        return this.windowSize;
      }

      public void AddPage(object page)
      {
        this.pages.Add(page);
        this.Trim();
      }

      public object GetPage(int index)
      {
        return this.pages.Ic(index);
      }

      public int GetPageCount()
      {
        return this.pages.uI();
      }

      /// <summary>
      /// Moves oldestIndex up to the page count minus windowSize when that is larger; pages stay in
      /// the list. Example: 5 pages with window 3 give oldestIndex 2, after which MoveToFirstPage
      /// returns false. A size of 0 or less leaves it unchanged.
      /// </summary>
      private void Trim()
      {
        if (this.windowSize <= 0)
          return;
        for (int index = this.oldestIndex; index < this.GetPageCount() - this.windowSize; ++index)
          this.oldestIndex = index + 1;
      }

      public void Reset()
      {
        this.pages.Clear();
        this.oldestIndex = 0;
      }
    }
  }
}
