/*
 * Splits the text in one column into cross-apply rows with WnC.CH, using the separator from
 * argument 1 of the function or a comma by default. Each piece is one row, and Ds returns the
 * current piece whatever column name is asked for. Loading happens on the first Em after
 * construction or DL(true).
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class Woa:WPP
	{
	private IResultSet resultSet;
	private int columnIndex;
	private SqlCrossApply crossApply;
	private bool loaded=false;
	private SplitValues values;
		
		public Woa(IResultSet v, int r, SqlCrossApply caa)
		{
			resultSet = v;
			columnIndex = r;
			crossApply = caa;
		}
		
		public void DL(bool v)
		{
			if (v)
			{
				loaded = false;
			}
			if (values != null)
			{
				values.Reset();
			}
		}
		
		public bool EP()
		{
			return values != null && values.MovePrevious();
		}
		
		public bool Em()
		{
			if (!loaded)
			{
				Load();
			}
			return values != null && values.MoveNext();
		}
		
		public string Ds(string v)
		{
			if (values != null)
			{
				return values.GetValue(v);
			}
			return null;
		}
		
		public SqlColumnDefinition DA(SqlColumn a)
		{
			return crossApply.GetColumnDef(a);
		}
		
		public bool DR(SqlCrossApply a)
		{
			return crossApply == a;
		}
		
		private string GetSeparator()
		{
			// WPm.u throws for a non-constant argument, so Load can fail with that error.
			string a = WPm.u(crossApply);
			if (!WnC.mU(a))
			{
				return a;
			}
			return ",";
		}
		
		private void Load()
		{
			loaded = true;
			string[] et = WnC.CH((string)resultSet.GetValue(columnIndex), GetSeparator());

			values = new SplitValues(et);
		}
	
		sealed class SplitValues
		{
			private string[] items;
			private int position;
			
			public SplitValues(string[] kq)
			{
				// A null split result becomes a one-element array holding null, so the base row
				// still yields one row whose value is null.
				items = kq == null ? new string[1] : kq;
				position = -1;
			}
			
			public int Count()
			{
				return items.Length;
			}
			
			public bool MoveNext()
			{
				position++;
				return position < Count();
			}
			
			public bool MovePrevious()
			{
				position--;
				return position >= 0;
			}
			
			public void Reset()
			{
				position = -1;
			}
			
			public string GetValue(string column)
			{
				if (position < 0 || position >= Count())
				{
					return null;
				}
				return items[position];
			}
		}
	}
}
