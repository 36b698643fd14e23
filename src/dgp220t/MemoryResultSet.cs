/*
 * Serves a MemoryResult as a forward-only IResultSet: Next walks the result's row list by index,
 * and GetValue reads a named field of the current row and converts it to the requested type.
 * Previous and Absolute always return false.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class MemoryResultSet : IResultSet
	{
		private readonly MemoryResult mResult;
		public MemoryResultSet(MemoryResult rslt) : this(rslt, false)
		{
		}

		private int mRowCount = 0;
		private int mRowIndex = -1;
		private bool mChangeReport = false;

		public MemoryResultSet(MemoryResult rslt, bool changeReport)
		{
			mResult = rslt;
			// This count is taken once here, so rows added to s later affect Next but not
			// GetRowsAffected.
			mRowCount = rslt.s.Mx();
			mChangeReport = changeReport;
		}

		public static readonly string c = "index";
		public static readonly string w = "code";
		public static readonly string R = "errmsg";

		public bool Previous()
		{
			return false;
		}

		public bool Next()
		{
			// mRowIndex starts at -1, so the first call moves to row 0 only if s.Mx() is above 0.
			bool bRet = mRowIndex + 1 < mResult.s.Mx();
			if (bRet)
			{
				mRowIndex++;
			}

			return bRet;
		}

		public bool Absolute(int row)
		{
			return false;
		}

		public void Close()
		{
		}

		public ColumnInfo[] GetMetadata()
		{
			return mResult.Columns;
		}

		public object GetValue(int c)
		{
			ColumnInfo col = mResult.Columns[c];
			return GetValue(c, col.GetDataType());
		}

		public object GetValue(int c, int vt)
		{
			NamedRow lst = mResult.s.lb(mRowIndex);
			ColumnInfo col = mResult.Columns[c];
			// The field is looked up by the column name after StringUtil.pd, and its text is
			// converted to vt by ValueConverter.Default.
			string fld = StringUtil.pd(col.GetColumnName());
			string str = lst.Get(fld);
			return ValueConverter.Default.ConvertTo(str, vt, 255);
		}

		public int GetColumnCount()
		{
			return mResult.Columns.Length;
		}

		public int GetRowsAffected()
		{
			int rc;
			// A change report gives -1 in place of the row count.
			if (mChangeReport)
			{
				rc = -1;
			}
			else
			{
				rc = mRowCount;
			}
			return rc;
		}

		public void AddNextPageWatcher(INextPageWatcher watcher)
		{
		}
	}

}
