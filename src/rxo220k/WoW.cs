/*
 * Combines each row of an underlying result set with the rows of its cross-apply sources, like
 * nested loops. Next fetches base rows and asks the WPP sources for the next combination, skipping
 * base rows for which a source yields nothing. Values come through the WPz accessors, either
 * straight from the base set or as text from a source converted to the column type. Previous and
 * Absolute return false, so only forward movement is offered.
 */
using System;
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WoW:aKU
	{
		private IResultSet resultSet;
		private WPz[] accessors;
		private WPP[] applies;
		private bool needsNextRow;
		private JIy<WPP> pending;
		private JIy<WPP> active;
		private int row=-1;
		private bool convertToGmt;
		
			public WoW(IResultSet rs, WvG s, WPz[] columns, WPP[] crossApplies) : base(s, null)
			{
				resultSet = rs;
				accessors = columns;
				applies = crossApplies;
				needsNextRow = true;
				pending = new JIy<WPP>();
				active = new JIy<WPP>();
				row = -1;
				this.o = BuildColumns();
				l();
				convertToGmt = s.OC("convertdatetimetogmt", false);
			}
			
			public override bool Previous()
			{
				return false;
			}
			
			public override bool Next()
			{
				if (needsNextRow && !FetchNextRow())
				{
					return false;
				}
				bool s = AdvanceApplies();
				needsNextRow = !s;
				// FetchNextRow clears needsNextRow, so this loop ends once the base set runs out,
				// and Next then returns false.
				while (needsNextRow)
				{
					s = FetchNextRow();
					if (s)
					{
						s = AdvanceApplies();
						needsNextRow = !s;
					}
				}
				if (s)
				{
					// row starts at -1, so the first combination returned is row 0.
					row += 1;
				}
				return s;
			}
			
			public override bool Absolute(int r)
			{
				return false;
			}
			
			public override void Close()
			{
				if (!fdv)
				{
					resultSet.Close();
					base.Close();
				}
			}
			
			public override int GetRow()
			{
				return row;
			}
			
			public override int GetRowsAffected()
			{
				return resultSet.GetRowsAffected();
			}
			
			public override void AddNextPageWatcher(INextPageWatcher l)
			{
				resultSet.AddNextPageWatcher(l);
			}
			
			public override object GetValue(int column)
			{
				return GetValue(column, -99);
			}
			
			public override object GetValue(int e, int n)
			{
				return ReadValue(e, n);
			}
			
			private object ReadValue(int e, int n)
			{
				if (e < 0 || e >= accessors.Length)
				{
					return null;
				}
				int q;
				// -99 means no type was requested, so the column's declared type from this.o is
				// used.
				if (n == -99)
				{
					q = 16;
				}
				else
				{
					q = n;
				}
				int scale = 0;
				if (e > -1 && this.o != null)
				{
					ColumnInfo d = this.o[e];
					if (n == -99)
					{
						q = d.GetDataType();
					}
					// Scale is passed to the conversion only for type codes 7, 8 and 15.
					if (q >= 0x7 && q <= 0x8 || q == 0xf)
					{
						scale = d.GetScale();
					}
				}
				WPz accessor = accessors[e];
				if (accessor.EQ())
				{
					return accessor.jP(resultSet, q);
				}
				string source = accessor.Dk(resultSet);
				if (q == -99)
				{
					q = this.o[e].GetDataType();
				}
				try
				{
					return fdw[e].k.e(source, q, scale, convertToGmt);
				}
				catch (Exception ex)
				{
					// When M accepts the type, a failed conversion is logged and read as null;
					// otherwise the exception propagates.
					if (M(q))
					{
						if (s != null)
						{
							ILogger u = s.GetLogger();
							if (u != null)
							{
								u.Log(0, "", atH.u(ex));
							}
						}
						return null;
					}
					else
					{
						throw ex;
					}
				}
			}
			
			private ColumnInfo[] BuildColumns()
			{
				ColumnInfo[] columns = new ColumnInfo[accessors.Length];
				for (int i = 0; i < columns.Length; i++)
				{
					columns[i] = accessors[i].EO();
				}
				return columns;
			}
			
			/// <summary>
			/// Asks active sources for another value; an exhausted one is reset with DL(false) and
			/// put back in pending so the next one advances, like an odometer. False means the base
			/// row has no further combinations.
			/// </summary>
			private bool AdvanceActive()
			{
				while (!active.y())
				{
					WPP ik = active.S();
					if (ik.Em())
					{
						active.g(ik);
						return true;
					}
					else
					{
						ik.DL(false);
						pending.g(ik);
					}
				}
				return false;
			}
			
			/// <summary>
			/// Every pending source must yield a value for a combination to exist. An exhausted one
			/// is reset while an active one advances, then it is tried again. So a source that is
			/// empty from the start ends the base row with no output.
			/// </summary>
			private bool AdvanceApplies()
			{
				if (pending.y() && !AdvanceActive())
				{
					return false;
				}
				while (pending.l() > 0)
				{
					WPP e = pending.S();
					if (!e.Em())
					{
						e.DL(false);
						pending.g(e);
						if (!AdvanceActive())
						{
							return false;
						}
					}
					else
					{
						active.g(e);
					}
				}
				return true;
			}
			
			private bool FetchNextRow()
			{
				needsNextRow = false;
				bool hasRow = resultSet.Next();
				pending.c();
				active.c();
				// Each source is reset with DL(true) so it re-reads its column for the new base
				// row, and sources are added from last to first.
				for (int i = applies.Length - 1; i >= 0; i--)
				{
					applies[i].DL(true);
					pending.g(applies[i]);
				}
				return hasRow;
			}
	}
}
