namespace EvdeFen.Sql{
	/// <summary>
	/// A data type a provider supports: its name and DataType code.
	/// </summary>
	public class DataTypeInfo{
		private readonly string _typeName;
		private readonly int _dataType;

		public DataTypeInfo(string typeName, int dataType){
			_typeName = typeName;
			_dataType = dataType;
		}

		public string GetTypeName(){ return _typeName; }
		public int GetDataType(){ return _dataType; }
	}
}
