using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Gives the size, precision and scale a column of a data type reports; -1 asks for the
	/// type's default.
	/// </summary>
	internal abstract class DataTypeMapper
	{
		public virtual ResultDataType Map(int dataType, int size, int precision, int scale)
		{
			int columnSize = size < 0 ? DataTypeSizes.DisplaySize(dataType) : size;
			int digits = precision < 0 ? (dataType == 7 || dataType == 8 || dataType == 11 || dataType == 12 ? columnSize : 0) : precision;
			return new ResultDataType(dataType, columnSize, digits, scale < 0 ? (dataType == 7 ? 10 : 0) : scale);
		}
	}
}
