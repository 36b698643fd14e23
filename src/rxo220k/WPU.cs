/*
 * Turns delimited text stored in one column of the current base row into a small table for a cross
 * apply. The first record supplies column names and each later non-empty record supplies a row.
 * Load runs on the first Em after construction or after DL(true). It hands the text to WnG with
 * RowCollector as the receiver. Em, EP and Ds then walk and read the collected rows by column
 * name.
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WPU:WPP
	{
	private IResultSet resultSet;
	private int columnIndex;
	private SqlCrossApply crossApply;
	private bool loaded;
	private RowCollector rows;
		
		public WPU(IResultSet r, int c, SqlCrossApply caa)
		{
			resultSet = r;
			columnIndex = c;
			crossApply = caa;
		}

		/// <summary>
		/// DL(true) makes the next Em parse the column again; in either case the cursor goes back
		/// to before the first row.
		/// </summary>
		public void DL(bool v)
		{
			if (v)
			{
				loaded = false;
			}
			if (rows != null)
			{
				rows.Reset();
			}
		}

		public bool EP()
		{
			return rows != null && rows.MovePrevious();
		}

		public bool Em()
		{
			if (!loaded)
			{
				Load();
			}
			return rows != null && rows.MoveNext();
		}

		public string Ds(string v)
		{
			if (rows != null)
			{
				return rows.GetValue(v);
			}
			return null;
		}

		public SqlColumnDefinition DA(SqlColumn v)
		{
			return crossApply.GetColumnDef(v);
		}

		public bool DR(SqlCrossApply z)
		{
			return crossApply == z;
		}

		private string GetSeparator()
		{
			string a = WPm.u(crossApply);
			if (WnC.mU(a))
			{
				return ",";
			}
			return a;
		}

		/// <summary>
		/// Sets loaded first and always replaces rows, so text for which WnC.mU holds leaves an
		/// empty collector and Em returns false instead of retrying the load.
		/// </summary>
		private void Load()
		{
			loaded = true;
			string v = (string)resultSet.GetValue(columnIndex);
			rows = new RowCollector();
			if (!WnC.mU(v))
			{
				WnG parser = new WnG(rows, GetSeparator(), true);
				parser.M(v);
				parser.vQ();
			}
		}
		
		sealed class RowCollector:Wnn 
		{
			/// <summary>
			/// Values that arrive through vF before the first vT are header names; after it they
			/// belong to data rows.
			/// </summary>
			private bool headerRead=false;
			private Jlz columns=new Jlz();
			private JlH<JlH<string>> rows=new JlH<JlH<string>>();
			private JlH<string> currentRow=null;
			private int position=-1;
			
			public int Count()
			{
				return rows.H();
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
			
			/// <summary>
			/// The name goes through WnC.ma before lookup, as header names did in vF; a row shorter
			/// than the header gives null for the columns it lacks.
			/// </summary>
			public string GetValue(string v)
			{
				if (position < 0 || position >= Count())
				{
					return null;
				}
				JlH<string> e = rows.p(position);
				v = WnC.ma(v);
				if (columns.ContainsKey(v))
				{
					int xn = (int)columns.J(v);
					if (xn >= 0 && xn < e.H())
					{
						return e.p(xn);
					}
				}
				return null;
			}
			
			public void vF(string v)
			{
				if (!headerRead)
				{
					columns.M(WnC.ma(v), columns.w());
					return;
				}
				if (currentRow == null)
				{
					currentRow = new JlH<string>();
				}
				currentRow.Add(v);
			}
			
			/// <summary>
			/// Ends a record: the first call closes the header, and a record that received no
			/// values is dropped rather than added as an empty row.
			/// </summary>
			public void vT()
			{
				headerRead = true;
				if (currentRow != null && currentRow.H() > 0)
				{
					rows.Add(currentRow);
				}
				currentRow = null;
			}
			
			public RowCollector()
			{
			}
		}
	}
}
