namespace SharePointConnector
{
	/// <summary>The kind of request an OperationDispatcher routes.</summary>
	internal enum QueryKind
	{
		None,
		Select,
		Insert,
		Update,
		ListTables,
		ListViews,
		ListColumns
	}
}
