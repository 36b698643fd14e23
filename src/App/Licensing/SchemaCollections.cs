namespace App.Licensing
{
	/// <summary>
	/// Names of the schema collections GetSchema answers.
	/// </summary>
	internal static class SchemaCollections
	{
		public const string MetaDataCollections = "MetaDataCollections";
		public const string Tables = "Tables";
		public const string Views = "Views";
		public const string Columns = "Columns";
		public const string Procedures = "Procedures";
		public const string PROCEDURE_PARAMETERS = "ProcedureParameters";
	}
}
