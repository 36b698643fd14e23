/*
 * Column accessor for a value produced by a cross apply. EQ returns false, so WoW reads it as text
 * through Dk, which asks the WPP source for the definition's column name, and then converts it. EO
 * builds the metadata from the definition's data type and size at the given ordinal.
 */
using EvdeFen.Sql;
namespace rxo220k
{
	// *** This is an internal class, do not use directly ***
	sealed class WoI : WPz
	{
	private WPP source;
	private SqlColumnDefinition definition;
	private string name;
	private int ordinal;
		
		public WoI(int ordinal, WPP source, SqlColumnDefinition definition, string name)
		{
			this.ordinal = ordinal;
			this.source = source;
			this.definition = definition;
			this.name = name;
		}
		
		public bool EQ()
		{
			return false;
		}
		
		public object jP(IResultSet a, int b)
		{
			return null;
		}
		
		public string Dk(IResultSet a)
		{
			return source.Ds(definition.ColumnName);
		}

		public ColumnInfo EO()
		{
			int[] sizes = Wnz.e(aWI.J(definition.GetDataTypeAsRSBType()), definition.ColumnSize, null);
			return new MetaInfo(ordinal, "", "", "", "", definition.ColumnName, definition.ColumnName, aWI.J(definition.GetDataTypeAsRSBType()), 0, sizes[0], sizes[1], sizes[2], false, false, false, true, true, false, false, null, null, null);
		}
	}
}
