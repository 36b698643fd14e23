/*
 * Column accessor whose value is always null. EQ is true, so WoW calls jP, which returns null. EO
 * describes the column with ordinal -1, its name and alias, type code 16 and size 2000.
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class Wol:WPz
	{
	private SqlColumn column;
		
		public Wol(SqlColumn a)
		{
			column = a;
		}
		
		public bool EQ()
		{
			return true;
		}
		
		public object jP(IResultSet a, int b)
		{
			return null;
		}
		
		public string Dk(IResultSet a)
		{
			return null;
		}
		
		public ColumnInfo EO()
		{
			return new MetaInfo(-1, "", "", "", "", column.GetColumnName(), column.GetAlias(), 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
		}
	}
}
