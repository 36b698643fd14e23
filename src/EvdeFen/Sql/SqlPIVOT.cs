namespace EvdeFen.Sql{
	/// <summary>
	/// PIVOT (value FOR pivot IN (columns)) or UNPIVOT of a table.
	/// </summary>
	public class SqlPIVOT{
		private readonly PIVOTType _type;
		private readonly SqlColumn _valueColumn;
		private readonly SqlColumn _pivotColumn;
		private readonly SqlExpression[] _columnList;

		public SqlPIVOT(PIVOTType type, SqlColumn valueColumn, SqlColumn pivotColumn, SqlExpression[] columnList){
			_type = type;
			_valueColumn = valueColumn;
			_pivotColumn = pivotColumn;
			_columnList = columnList;
		}

		/// <summary>
		/// "new" hides object.GetType only for calls through SqlPIVOT; through an object reference
		/// GetType still gives the runtime type.
		/// </summary>
		public new PIVOTType GetType(){ return _type; }
		public SqlColumn GetValueColumn(){ return _valueColumn; }
		public SqlColumn GetPivotColumn(){ return _pivotColumn; }
		public SqlExpression[] GetColumnList(){ return _columnList; }
	}
}
