namespace EvdeFen.Sql{
	/// <summary>
	/// What preparing a statement tells: the columns its result will have and how many
	/// parameters it takes.
	/// </summary>
	public class PreparedResult{
		private readonly ColumnInfo[] _metadata;
		private readonly int _parameterCount;

		public PreparedResult(ColumnInfo[] metadata, int parameterCount){
			_metadata = metadata;
			_parameterCount = parameterCount;
		}

		public ColumnInfo[] GetMetadata(){ return _metadata; }
		public int GetParameterCount(){ return _parameterCount; }
	}
}
