namespace App.Licensing
{
	/// <summary>
	/// Receives the columns column discovery finds, one ColumnName/DataTypeName/... set each.
	/// </summary>
	internal interface ISchemaWriter
	{
		void AddColumn(ConnectionParameters parameters);
	}
}
