namespace EvdeFen.Sql{
	/// <summary>
	/// What a function sees while it is evaluated: the connection, the value converter and the
	/// current row.
	/// </summary>
	public class FunctionEvaluationContext{
		private readonly IDataConnection _connection;
		private readonly IValueConverter _converter;
		private readonly IResultSet _row;

		public FunctionEvaluationContext(IDataConnection connection, IValueConverter converter, IResultSet row){
			_connection = connection;
			_converter = converter;
			_row = row;
		}

		public IDataConnection GetConnection(){ return _connection; }
		public IValueConverter GetConverter(){ return _converter; }
		public IResultSet GetRow(){ return _row; }
	}
}
