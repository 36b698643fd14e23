/*
 * Column accessor that passes a column of the underlying result set through. EQ is true, so jP
 * reads the original ordinal with the requested type, while EO reports the column at its new
 * ordinal.
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WoR : WPz
	{
	private ColumnInfo info;
	private int ordinal;
		
		public WoR(ColumnInfo info, int ordinal)
		{
			this.info = info;
			this.ordinal = ordinal;	
		}
		
		public bool EQ()
		{
			return true;
		}
		
		public object jP(IResultSet z, int g)
		{
			return z.GetValue(info.GetOrdinal(), g);
		}
		
		public string Dk(IResultSet z)
		{
			return null;
		}
		
		public ColumnInfo EO()
		{
			return new ColumnInfo(ordinal, info);
		}
	}
}
