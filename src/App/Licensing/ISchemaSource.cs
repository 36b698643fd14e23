namespace App.Licensing
{
	/// <summary>
	/// A source of schema (.rsd) texts by name, given to a session in place of its Location files.
	/// </summary>
	internal interface ISchemaSource
	{
		ObjectList<string> GetSchemaList();
		string GetSchemaText(string schemaName);
	}
}
