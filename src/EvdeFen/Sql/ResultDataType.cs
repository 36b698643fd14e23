namespace EvdeFen.Sql{
	/// <summary>
	/// The data type, size, precision and scale a formula returns.
	/// </summary>
	public class ResultDataType{
		public int DataType;
		public int ColumnSize;
		public int Precision;
		public int Scale;

		public ResultDataType(int dataType, int columnSize, int precision, int scale){
			DataType = dataType;
			ColumnSize = columnSize;
			Precision = precision;
			Scale = scale;
		}
	}
}
