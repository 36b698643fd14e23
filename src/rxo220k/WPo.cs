/*
 * Exposes text from one column as cross-apply rows by navigating an IBS parser to a root path,
 * taken from argument 1 of the function or "$" by default. When the node there has kind 1, each
 * element rootPath[0], rootPath[1] and so on becomes a row. Ds looks up a member of the current
 * node and navigates to ".." after reading.
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WPo:WPP
	{
	private IResultSet resultSet;
	private SqlCrossApply crossApply;
	private bool isArray=false;
	private int index;
	private int count=0;
	private IBS parser;
	private string rootPath;
	private int columnIndex;
	private bool loaded;
		
		public WPo(IResultSet a, int b, SqlCrossApply c)
		{
			resultSet = a;
			columnIndex = b;
			rootPath = WPm.u(c);
			crossApply = c;
			if (WnC.mU(rootPath))
			{
				rootPath = "$";
			}
			loaded = false;
		}
		
		public void DL(bool a)
		{
			if (a)
			{
				parser = null;
				isArray = false;
				loaded = false;
				count = 0;
			}
			index = -1;
		}
		
		/// <summary>
		/// The first call only loads, which positions at the first element, and returns true; each
		/// later call steps to the next index and compares it with count.
		/// </summary>
		public bool Em()
		{
			if (!loaded)
			{
				Load();
				return true;
			}
			MoveNext();
			return index < count;
		}
		
		public bool EP()
		{
			return false;
		}
		
		public string Ds(string a)
		{
			if (parser == null)
			{
				return null;
			}
			// Kinds 3 and 4 are returned as read, kind 2 goes through Unquote, and any other kind
			// gives null.
			if (index < count && parser.Ol(a))
			{
				string v = null;
				switch (parser.l())
				{
					case 4:
						v = parser.V();
						break;
					case 3:
						v = parser.V();
						break;
					case 2:
						v = Unquote(parser.V());
						break;
					default:
						v = null;
						break;
				}
				parser.N("..");
				return v;
			}
			return null;
		}
		
		private string Unquote(string a)
		{
			if (a == null || a.Length == 0)
			{
				return a;
			}
			return JIt.o(a, 1, a.Length - 1);
		}
		
		public SqlColumnDefinition DA(SqlColumn a)
		{
			return crossApply.GetColumnDef(a);
		}
		
		public bool DR(SqlCrossApply a)
		{
			return crossApply == a;
		}
		
		private void Load()
		{
			loaded = true;
			// A negative column index leaves parser null, so every Ds returns null.
			if (columnIndex < 0)
			{
				return;
			}
			string v = (string)resultSet.GetValue(columnIndex);
			if (!WnC.mU(v))
			{
				parser = new IBS();
				parser.V(true);
				parser.a(v);
				parser.c();
				parser.N(rootPath);
				// For kind 0 count stays 0, so index < count fails and Ds returns null.
				if (parser.l() == 1)
				{
					isArray = true;
					count = parser.i();
					index = -1;
					MoveNext();
				}
				else if (parser.l() == 0)
				{
					isArray = false;
					count = 0;
					index = -1;
				}
			}
		}
		
		private void MoveNext()
		{
			index += 1;
			// Only arrays move the parser; otherwise index just climbs past count.
			if (isArray && index < count)
			{
				parser.N(rootPath + "[" + index + "]");
			}
		}
	}
}
