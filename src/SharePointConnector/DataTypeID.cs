namespace SharePointConnector
{
	/// <summary>The return type codes (EvdeFen.Sql.DataType) a date filter's function may have.</summary>
	internal static class DataTypeID
	{
		public const int DATETIME = (int) EvdeFen.Sql.DataType.TIMESTAMP;

		public const int INTEGER = (int) EvdeFen.Sql.DataType.INT;
	}
}
