namespace App.Licensing
{
	/// <summary>
	/// Marks a built-in procedure of the provider; the data access calls each by its own entry method.
	/// </summary>
	internal interface ISchemaCommand
	{
	}
}
