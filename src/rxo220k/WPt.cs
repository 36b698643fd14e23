using System;
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WPt:WPP
	{
	private IResultSet resultSet;
	private int columnIndex;
	private SqlCrossApply crossApply;
	private string rootPath;
	private int flags;
	private IDJ navigator=null;
	private bool loaded=false;
	/// <summary>
	/// MoveNext increments before navigating, so starting at 0 makes the first row index 1.
	/// </summary>
	private int position=0;
	private bool finished=false;
		
		public WPt(IResultSet v, int t, SqlCrossApply caa)
		{
			resultSet = v;
			columnIndex = t;
			rootPath = WPm.u(caa);
			crossApply = caa;
			flags = WPm.e(caa);
			if (WnC.mU(rootPath))
			{
				rootPath = "/*/*";
			}
		}
		
		public void DL(bool v)
		{
			if (v)
			{
				navigator = null;
				loaded = false;
			}
			position = 0;
			this.finished = false;
		}
		
		public bool EP()
		{
			return false;
		}
		
		public bool Em()
		{
			if (!loaded)
			{
				Load();
				return !finished;
			}
			MoveNext();
			return !finished;
		}
		
		public string Ds(string v)
		{
			if (navigator == null)
			{
				return null;
			}
			string value = null;
			if (!finished)
			{
				if (SearchAttributes())
				{
					value = FindAttribute(v);
				}
				// FindElement runs only when the attribute search produced a value that WnC.mU
				// reports.
				if (WnC.mU(value) && SearchElements())
				{
					value = FindElement(v);
				}
			}
			return value;
		}
		
		public SqlColumnDefinition DA(SqlColumn v)
		{
			return crossApply.GetColumnDef(v);
		}
		
		public bool DR(SqlCrossApply v)
		{
			return crossApply == v;
		}
		
		private bool SearchAttributes()
		{
			return flags == 1 || flags == 0;
		}
		
		private bool SearchElements()
		{
			return flags == 2 || flags == 0;
		}
		
		private string FindAttribute(string v)
		{
			for (int i = 0; i < navigator.d(); i++)
			{
				if (WnC.EB(v, navigator.y(i)))
				{
					return navigator.d(i);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Navigating to the column moves the navigator off the row, so finally re-navigates to the
		/// saved c() text with [position] appended; a lookup that throws gives null.
		/// </summary>
		private string FindElement(string v)
		{
			string stuff = navigator.c();
			try
			{
				navigator.H(v);
				return navigator.S();
			}
			catch (Exception x)
			{
				return null;
			}
			finally
			{
				navigator.H(Indexed(stuff, position));
			}
		}
		
		private void Load()
		{
			loaded = true;
			if (columnIndex < 0)
			{
				return;
			}
			position = 0;
			this.finished = false;
			string v = (string)resultSet.GetValue(columnIndex);
			if (!WnC.mU(v))
			{
				navigator = new IDJ();
				navigator.o(true);
				navigator.u(v);
				navigator.q();
				MoveNext();
			}
		}
		
		private string Indexed(string v, int t)
		{
			return v + "[" + t + "]";
		}
		
		/// <summary>
		/// A navigation failure sets finished, which ends enumeration in Em and makes Ds return
		/// null.
		/// </summary>
		private void MoveNext()
		{
			position++;
			try
			{
				navigator.H(Indexed(rootPath, position));
			}
			catch (Exception x)
			{
				this.finished = true;
			}
		}
	}
}
