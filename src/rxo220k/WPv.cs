/*
 * Turns delimited text in one column into cross-apply rows of one value each. The text is parsed
 * with WnG using the separator from argument 1, or a comma by default. LineCollector keeps only
 * the values before the first record end. Ds ignores the requested name and returns the value at
 * the current position.
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WPv:WPP
	{
	private IResultSet resultSet;
	private int columnIndex;
	private SqlCrossApply crossApply;
	private JlH<string> values=null;
	private int position;
		
		public WPv(IResultSet a, int b, SqlCrossApply c)
		{
			resultSet = a;
			columnIndex = b;
			crossApply = c;
			values = null;
		}
		
		public void DL(bool a)
		{
			if (a)
			{
				values = null;
			}
			// Em increments before reading, so it relies on DL having set position to -1;
			// WoW.FetchNextRow calls DL(true) on every source before any Em.
			position = -1;
		}
		
		public bool EP()
		{
			if (values == null)
			{
				Load();
			}
			position--;
			return position >= 0;
		}
		
		public bool Em()
		{
			if (values == null)
			{
				Load();
			}
			position++;
			return position < values.H();
		}
		
		public string Ds(string a)
		{
			if (values != null && position >= 0 && position < values.H())
			{
				return values.p(position);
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
			string a = WPm.u(crossApply);
			if (WnC.mU(a))
			{
				return ",";
			}
			return a;
		}
		
		private void Load()
		{
			string a = (string)resultSet.GetValue(columnIndex);

			if (!WnC.mU(a))
			{
				string z = GetSeparator();
				LineCollector cons = new LineCollector();
				WnG parser = new WnG(cons, z, true);
				parser.M(a);
				parser.vQ();
				values = cons.GetValues();
			}
			else
			{
				// An empty list makes the first Em return false, so this base row yields no
				// cross-apply rows.
				values = new JlH<string>();
			}
		}
		
		sealed class LineCollector:Wnn 
		{
			private JlH<string> values=new JlH<string>();
			private bool lineEnded;
			
			public JlH<string> GetValues()
			{
				return values;
			}
			
			public void vF(string value)
			{
				if (!lineEnded)
				{
					values.Add(value);
				}
			}
			
			public void vT()
			{
				lineEnded = true;
			}
		}
	}
}
